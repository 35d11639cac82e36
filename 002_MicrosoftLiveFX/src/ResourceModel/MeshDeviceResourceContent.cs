using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// MeshDevice resource content
	/// </summary>
	[DataContractAttribute(Name = "DeviceContent", Namespace = "http://user.windows.net")]
	sealed internal class MeshDeviceResourceContent : ResourceContent {
		/// <summary>
		/// Whether the device is currently online
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="IsOnline")]
		internal bool IsOnline;

		/// <summary>
		/// Whether a remote connection is active from the device
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="IsRemoteConnectionActive")]
		internal bool IsRemoteConnectionActive;

		/// <summary>
		/// Whether the device is local
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name = "IsLocal")]
		internal bool IsLocal;

		/// <summary>
		/// Device type
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="Type")]
		internal string Type = MeshDeviceResource.DefaultType;
	}
}

using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Data Entry resource content
	/// </summary>
	[DataContractAttribute(Name = "DataEntryContent", Namespace = "http://user.windows.net")]
	sealed internal class DataEntryResourceContent : ResourceContent {
		/// <summary>
		/// Resource identifier for the parent
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "ParentId")]
		internal string ParentId;

		/// <summary>
		/// Media resource information
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "MediaResource")]
		internal MediaResource MediaResource;
	}
}

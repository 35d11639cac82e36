using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Error resource content
	/// </summary>
	[DataContractAttribute(Name = "ErrorContent", Namespace = "http://user.windows.net")]
	sealed internal class ErrorResourceContent : ResourceContent {
		/// <summary>
		/// Error code
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Code")]
		internal int Code;

		/// <summary>
		/// Error message
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Message")]
		internal string Message;
	}
}

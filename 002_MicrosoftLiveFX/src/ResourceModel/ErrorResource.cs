/*
 * Represents an error reply, keeping a numeric code and a message in an ErrorResourceContent. It
 * is either built inside the assembly from a code and message, or loaded from an Atom entry whose
 * content element holds those fields, as ExceptionUtility does.
 */
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// Represents an error returned by the service
	/// </summary>
	[DataContractAttribute(Name = "Error", Namespace = "http://user.windows.net")]
	public sealed class ErrorResource : Resource {
		#region Constructor Methods

		/// <summary>
		/// Constructs a ErrorResource with the specified Error code
		/// </summary>
		/// <param name="code">Error code</param>
		internal ErrorResource(int code)
			: this(code, string.Empty) {
		}

		/// <summary>
		/// Constructs a ErrorResource with the specified Error code and message
		/// </summary>
		/// <param name="code">Error code</param>
		/// <param name="message">Error message</param>
		internal ErrorResource(int code, string message) {
			// Writes straight into the content object; the code-only constructor passes an empty
			// message.
			this.Content.Code = code;
			this.Content.Message = message;
		}

		/// <summary>
		/// Constructor for the Error Resource
		/// </summary>
		public ErrorResource() {
		}

		/// <summary>
		/// Constructor for Error Resource
		/// </summary>
		/// <param name="title">Title of the entry</param>
		internal ErrorResource(string title)
			: base(title) {
		}

		/// <summary>
		/// Constructs a ErrorResource from a SyndicationItem. A Resource is created 
		/// by deserializing the specific extensions from the given SyndicationItem.
		/// </summary>
		/// <param name="source">The SyndicationItem to populate the Mesh Resource from.</param>
		internal ErrorResource(SyndicationItem source)
			: base(source) {
		}

		#endregion

		#region Properties

		/// <summary>
		/// Error code
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Code")]
		public int Code {
			get {
				// With no content object the code reads as zero and the message as null.
				return this.IsContentNull ? 0 : this.Content.Code;
			}

			internal set {
				this.Content.Code = value;
			}
		}
		
		/// <summary>
		/// Error message
		/// </summary>
		[DataMember(EmitDefaultValue=false, Name="Message")]
		public string Message {
			get {
				return this.IsContentNull ? null : this.Content.Message;
			}

			internal set {
				this.Content.Message = value;
			}
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// The Resource Content object
		/// </summary>
		private ErrorResourceContent Content {
			get { return (ErrorResourceContent)this.ResourceContent; }
		}

		#endregion

		#region Resource Members

		/// <summary>
		/// Create the Content object for this class
		/// </summary>
		/// <see cref="Resource.CreateContent"/>
		internal override ResourceContent CreateContent() {
			return new ErrorResourceContent();
		}

		/// <summary>
		/// Core method to load content from a syndication item
		/// </summary>
		/// <param name="item">The syndication item from which to load content.</param>
		/// <returns>The loaded content</returns>
		internal override ResourceContent LoadSyndicationContent(SyndicationItem item) {
			// Code and message are read as XML from the item's content element.
			return this.ReadFromXmlSyndicationContent<ErrorResourceContent>(item.Content);
		}
		#endregion
	}
}

/*
 * Describes one URL attached to a contact, with its kind, text, label and identifier, as a data
 * contract read and written by DataContractSerializer. Each member is left out of the output when
 * it holds its type's default value. So a null Value or Name, an Id of zero, and a Type of
 * Personal (the enum's zero member) never appear in the serialized form.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel {

	[DataContractAttribute(Name = "ContactUrl", Namespace = "http://user.windows.net")]
	public sealed class ContactUrl {
		/// <summary>
		/// The url type
		/// </summary>
		[DataContractAttribute(Name = "ContactUrlType", Namespace = "http://user.windows.net")]
		public enum ContactUrlType {
			[EnumMember]
			Personal,

			[EnumMember]
			Business,

			[EnumMember]
			Image,

			[EnumMember]
			Attachment,

			[EnumMember]
			EBCDisplayDefinition,

			[EnumMember]
			EBCLogo,

			[EnumMember]
			EBCFinalImage,

			[EnumMember]
			Feed,

			[EnumMember]
			Other,
		}

		/// <summary>
		/// Type of the url
		/// </summary>
		private ContactUrlType type = ContactUrlType.Other;
		/// <summary>
		/// A new instance starts as Other, but DataContractSerializer does not run field
		/// initializers, so an omitted Type reads back as Personal.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Type")]
		public ContactUrlType Type {
			get { return this.type; }
			set { this.type = value; }
		}

		/// <summary>
		/// The url string value
		/// </summary>
		private string value;
		[DataMember(EmitDefaultValue = false, Name = "Value")]
		public string Value {
			get { return this.value; }
			set { this.value = value; }
		}

		/// <summary>
		/// The url label
		/// </summary>
		private string name;
		[DataMember(EmitDefaultValue = false, Name = "Name")]
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Unique identifier of the url in the current contact resource
		/// </summary>
		private short id;
		[DataMember(EmitDefaultValue = false, Name = "Id")]
		public short Id {
			get { return this.id; }
			internal set { this.id = value; }
		}
	}
}

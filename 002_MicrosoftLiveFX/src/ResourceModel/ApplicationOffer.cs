/*
 * Holds an offer as a name and a detail Uri for the data contract serializer. The name is
 * serialized through the OfferName property and the detail through the offerDetail field, so each
 * value appears once in the output.
 */
namespace Microsoft.LiveFX.ResourceModel
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>Represents an offer.</summary> 
    [DataContract(Namespace = "http://user.windows.net", Name = "Offer")]
    public sealed class ApplicationOffer
    {
        /// <summary>Represents the offer name.</summary>
        private string offerName;

        /// <summary>Represents the offer detail.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "OfferDetail")]
        internal Uri offerDetail;

        /// <summary>Initializes a new instance of the ApplicationOffer class.</summary> 
        /// <param name="offerName">The offer name.</param>
        /// <param name="offerDetail">The offer detail.</param>
        public ApplicationOffer(string offerName, Uri offerDetail)
        {
            this.offerName = offerName;
            this.offerDetail = offerDetail;
        }

        /// <summary>Initializes a new instance of the ApplicationOffer class.</summary> 
        /// <param name="source">The source object to clone.</param>
        internal ApplicationOffer(ApplicationOffer source)
        {
            // A null source leaves both values null instead of throwing, so cloning a missing
            // offer yields an empty one. The Uri reference is shared with the source.
            if (source != null)
            {
                this.offerName = source.offerName;
                this.offerDetail = source.offerDetail;
            }
        }
        
        /// <summary>Gets or sets the offer name.</summary> 
        [DataMember(EmitDefaultValue = false, Name = "OfferName")]
        public string OfferName
        {
            get
            {
                return this.offerName;
            }

            set
            {
                this.offerName = value;
            }
        }

        /// <summary>Gets or sets the offer detail.</summary> 
        public Uri OfferDetail
        {
            get
            {
                return this.offerDetail;
            }

            set
            {
                this.offerDetail = value;
            }
        }
    }
}

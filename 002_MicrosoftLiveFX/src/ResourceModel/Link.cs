/*
 * Holds the fields of a SyndicationLink in a form that DataContract serialization can store, and
 * converts it back. Each member is written only when it differs from its default, so a null Uri or
 * a zero Length is left out of the output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "Link")]
    sealed class Link
    {
        [DataMember(Name = "BaseUri", EmitDefaultValue = false)]
        internal Uri BaseUri;

        [DataMember(Name = "Length", EmitDefaultValue = false)]
        internal long Length;

        [DataMember(Name = "MediaType", EmitDefaultValue = false)]
        internal string MediaType;

        [DataMember(Name = "RelationshipType", EmitDefaultValue = false)]
        internal string RelationshipType;

        [DataMember(Name = "Title", EmitDefaultValue = false)]
        internal string Title;

        [DataMember(Name = "Uri", EmitDefaultValue = false)]
        internal Uri Uri;

        internal Link(Uri baseUri, Uri uri, string relationshipType, string title, string mediaType, long length)
        {
            this.Length = length;
            this.MediaType = mediaType;
            this.RelationshipType = relationshipType;
            this.Title = title;
            this.BaseUri = baseUri;
            this.Uri = uri;
        }

        /// <summary>
        /// A null link leaves every field at its default instead of throwing. ToSyndicationLink
        /// then yields a link with a null Uri and zero length.
        /// </summary>
        internal Link(SyndicationLink link)
        {
            if (link != null)
            {
                this.Length = link.Length;
                this.MediaType = link.MediaType;
                this.RelationshipType = link.RelationshipType;
                this.Title = link.Title;
                this.BaseUri = link.BaseUri;
                this.Uri = link.Uri;
            }
        }

        internal SyndicationLink ToSyndicationLink()
        {
            // BaseUri is not a constructor argument of SyndicationLink, so it is assigned after
            // construction so that relative Uri values can still be resolved against it.
            return new SyndicationLink(this.Uri, this.RelationshipType, this.Title, this.MediaType, this.Length)
            {
                BaseUri = this.BaseUri,
            };
        }
    }
}

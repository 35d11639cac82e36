/*
 * Keeps one element extension a resource did not recognise as its markup text, so that it survives
 * plain XML and JSON round trips and is written back into the next syndication item.
 */
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Xml;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "ResourceMarkupExtension")]
    public sealed class ResourceMarkupExtension
    {
        [DataMember(EmitDefaultValue = false, Name = "Markup")]
        private string markup;

        public ResourceMarkupExtension(SyndicationElementExtension extension)
        {
            using (XmlReader reader = extension.GetReader())
            {
                this.markup = reader.ReadOuterXml();
            }
        }

        public SyndicationElementExtension ToSyndicationElementExtension()
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(this.markup)))
            {
                return new SyndicationElementExtension(reader);
            }
        }
    }
}

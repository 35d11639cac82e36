/*
 * Wraps an Atom category's Name, Scheme and Label in a data contract. It is built either from a
 * SyndicationCategory or from the three strings, and ToSyndicationCategory turns it back into a
 * new SyndicationCategory. Fields that are null are left out when it is serialized.
 */
using System.Runtime;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Name = "Category", Namespace = "http://user.windows.net")]
    internal sealed class Category
    {
        internal Category(SyndicationCategory category)
        {
            // A null category leaves all three fields null, so ToSyndicationCategory then returns
            // a category whose name, scheme and label are all null.
            if (category != null)
            {
                this.Label = category.Label;
                this.Name = category.Name;
                this.Scheme = category.Scheme;
            }
        }

        internal Category(string name, string scheme, string label)
        {
            this.Label = label;
            this.Name = name;
            this.Scheme = scheme;
        }

        [DataMember(EmitDefaultValue = false, Name = "Label")]
        internal string Label;

        [DataMember(EmitDefaultValue = false, Name = "Name")]
        internal string Name;

        [DataMember(EmitDefaultValue = false, Name = "Scheme")]
        internal string Scheme;

        internal SyndicationCategory ToSyndicationCategory()
        {
            return new SyndicationCategory(this.Name, this.Scheme, this.Label);
        }
    }
}

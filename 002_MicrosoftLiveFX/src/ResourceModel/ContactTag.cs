/*
 * Pairs a short Id with a Name. ContactResource writes each tag as an Atom category whose scheme
 * ends in the Id.
 */
namespace Microsoft.LiveFX.ResourceModel
{
    public sealed class ContactTag
    {
        private short id;
        public short Id 
        {
            get { return id; }
            set { id = value; }
        }

        private string name;
        public string Name 
        {
            get { return name; }
            set { name = value; }
        }
    }
}

/*
 * Pairs a name with a type and gives the pair value equality, so two pairs with equal name and
 * type hash alike and match as dictionary keys or set members.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime {
    using System;

    // A simple container class for (string,Type) tuples used in the
    // function type system.
    public sealed class NameTypePair {
        public string Name { get; set; }
        public Type Type { get; set; }

        /// <summary>
        /// Adds the two component hashes; both Name and Type must be non-null for hashing and
        /// equality to work.
        /// </summary>
        public override int GetHashCode() { return Name.GetHashCode() + Type.GetHashCode(); }

        public override bool Equals(object obj) {
            if (!(obj is NameTypePair)) {
                return false;
            }

            NameTypePair pair = obj as NameTypePair;

            return Name.Equals(pair.Name) && Type.Equals(pair.Type);
        }
    }
}

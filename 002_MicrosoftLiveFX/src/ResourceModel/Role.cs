#pragma warning disable 1591

using System;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "Role")]
    public sealed class Role
    {
        private RoleType roleType;
        private bool canCreate;
        private bool canRead;
        private bool canUpdate;
        private bool canDelete;

        internal Role()
        {
        }

        /// <summary>
        /// Copies all five values from source, so a null source throws NullReferenceException when
        /// its fields are read.
        /// </summary>
        internal Role(Role source)
            : this(source.roleType, source.canCreate, source.canRead, source.canUpdate, source.canDelete)
        {
        }

        public Role(RoleType roleType, bool canCreate, bool canRead, bool canUpdate, bool canDelete)
        {
            this.roleType = roleType;
            this.canCreate = canCreate;
            this.canRead = canRead;
            this.canUpdate = canUpdate;
            this.canDelete = canDelete;
        }

        /// <summary>
        /// With EmitDefaultValue false, a role type equal to its type's default value and every
        /// flag that is false are left out when serialized. On reading, a member that is not
        /// present keeps its default.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Type")]
        public RoleType Type
        {
            get { return this.roleType; }
            set { this.roleType = value; }
        }

        [DataMember(EmitDefaultValue = false, Name = "CanCreate")]
        public bool CanCreate
        {
            get { return this.canCreate; }
            set { this.canCreate = value; }
        }

        [DataMember(EmitDefaultValue = false, Name = "CanRead")]
        public bool CanRead
        {
            get { return this.canRead; }
            set { this.canRead = value; }
        }

        [DataMember(EmitDefaultValue = false, Name = "CanUpdate")]
        public bool CanUpdate
        {
            get { return this.canUpdate; }
            set { this.canUpdate = value; }
        }

        [DataMember(EmitDefaultValue = false, Name = "CanDelete")]
        public bool CanDelete
        {
            get { return this.canDelete; }
            set { this.canDelete = value; }
        }
    }
}
#pragma warning restore 1591

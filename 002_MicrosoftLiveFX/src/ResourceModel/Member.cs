/*
 * Models a member of a shared resource. The member's email, role, owner flag and pending
 * invitation are held in a MemberResourceContent, alongside a link to the member's profiles.
 * Property reads fall back to defaults when content is null, while writes go straight to content.
 * The profiles link is saved as a syndication link on output and picked out by its relationship
 * type on input.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;

using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "Member")]
    public sealed class MemberResource : Resource
    {
        [DataMember(Name = "ProfilesLink", EmitDefaultValue = false)]
        internal Uri profilesLink;

        static ResourceDescription Description;

        public MemberResource()
        {
        }

        /// <summary>
        /// No base constructor is named, so the parameterless one runs first, and the property
        /// setters then write into Content.
        /// </summary>
        public MemberResource(string email, RoleType role, bool isOwner)
        {
            this.Email = email;
            this.Role = role;
            this.IsOwner = isOwner;
        }

        /// <summary>
        /// A member added by email alone gets the Full role and is not an owner.
        /// </summary>
        public MemberResource(string email)
            : this(email, RoleType.Full, false)
        {
        }

        public MemberResource(SyndicationItem source)
            : base(source)
        {
        }

        [DataMember(Name = "Invitation", EmitDefaultValue = false)]
        public Invitation PendingInvitation 
        { 
            get 
            { 
                return this.IsContentNull ? null : this.Content.PendingInvitation; 
            }

            set 
            {
                this.Content.PendingInvitation = value;
            }
        }

        [DataMember(Name = "Email", EmitDefaultValue = false)]
        public string Email
        {
            get
            {
                return this.IsContentNull ? null : this.Content.Email;
            }

            set
            {
                this.Content.Email = value;
            }
        }

        [DataMember(Name = "Role", EmitDefaultValue = false)]
        public RoleType Role
        {
            get
            {
                // Full is reported for null content, which matches the initial value
                // MemberResourceContent gives Role.
                return this.IsContentNull ? RoleType.Full : this.Content.Role;
            }

            set
            {
                this.Content.Role = value;
            }
        }

        [DataMember(Name = "IsOwner", EmitDefaultValue = false)]
        public bool IsOwner
        {
            get
            {
                return this.IsContentNull ? false : this.Content.IsOwner;
            }

            // The setter is internal, so ownership can be set through the constructor but not
            // changed from outside this assembly.
            internal set
            {
                this.Content.IsOwner = value;
            }
        }

        public Uri ProfilesLink
        {
            // Stored in the form MakeBaseRelativeUrl returns and resolved against the current
            // BaseUri on each read.
            get { return GetAbsoluteUri(this.BaseUri, this.profilesLink); }
            internal set { this.profilesLink = MakeBaseRelativeUrl(this.BaseUri, value); }
        }

        public bool InvitationAccepted
        {
            // True whenever PendingInvitation is null, which includes members whose content is
            // null.
            get { return this.PendingInvitation == null; }
        }

        MemberResourceContent Content
        {
            get { return (MemberResourceContent)this.ResourceContent; }
        }

        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            if (this.profilesLink != null)
            {
                // Written only when set, and typed as a feed, unlike the entry-typed links of
                // MappingResource.
                SyndicationHelper.SetLink(links, new SyndicationLink(this.profilesLink, "LiveFX/Profiles", "LiveFX/Profiles", "application/atom+xml;type=feed", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // Matched ignoring case. Returning true marks the link as consumed, and all other
            // links go to the base class.
            if (!string.IsNullOrEmpty(link.RelationshipType) &&
                link.RelationshipType.Equals("LiveFX/Profiles", StringComparison.OrdinalIgnoreCase))
            {
                // Assigning through the property stores the link in its base-relative form.
                this.ProfilesLink = this.GetAbsoluteUri(link);
                return true;
            }

            return base.LoadSyndicationLink(link);
        }

        internal override ResourceContent CreateContent()
        {
            return new MemberResourceContent();
        }

        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            return this.ReadFromXmlSyndicationContent<MemberResourceContent>(item.Content);
        }
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "MemberContent")]
    sealed class MemberResourceContent : ResourceContent
    {
        [DataMember(Name = "Email", EmitDefaultValue = false)]
        internal string Email;

        /// <summary>
        /// This initializer applies only when content is created by a constructor. DataContract
        /// deserialization skips it, so a role missing from the input keeps the type's default
        /// instead of Full.
        /// </summary>
        [DataMember(Name = "RoleType", EmitDefaultValue = false)]
        internal RoleType Role = RoleType.Full;

        [DataMember(Name = "IsOwner", EmitDefaultValue = false)]
        internal bool IsOwner;

        [DataMember(Name = "Invitation", EmitDefaultValue = false)]
        internal Invitation PendingInvitation;

        public MemberResourceContent()
        {
        }
    }
}

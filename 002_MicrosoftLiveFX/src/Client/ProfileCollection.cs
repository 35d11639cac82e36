/*
 * Presents a fetched set of profiles and picks out one profile's details by their .NET type.
 * Asynchronous adds and all removals throw NotSupportedException. GetProfile maps the requested
 * profile class to a resource profile type, scans the entries in order and returns the details of
 * the first entry that matches.
 */
using System;
using Microsoft.LiveFX.ResourceModel;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// Represents collection of basic profile.
    /// </summary>
    public sealed class ProfileCollection : LiveItemCollection<Profile, ProfileResource>
    {
        /// <summary>
        /// Takes over the entries of an existing collection through the base constructor.
        /// </summary>
        internal ProfileCollection(LiveItemCollection<Profile, ProfileResource> source)
            : base(source)
        {
        }

        /// <summary>
        /// Adding profile at live mesh is not supported currently.
        /// </summary>
        /// <param name="entry">profile entry that needs to be added</param>
        protected override void OnAddAsync(Profile entry)
        {
            // Only the asynchronous add is overridden here.
            throw new NotSupportedException("Add not supported on Profile Collection");
        }

        /// <summary>
        /// Removing profile from live mesh is not supported currently.
        /// </summary>
        /// <param name="entry">Profile to remove</param>
        public override void Remove(Profile entry)
        {
            throw new NotSupportedException("Remove not supported on Profile Collection");
        }

        /// <summary>
        /// Removing profile from live mesh is not supported currently.
        /// </summary>
        /// <param name="entry">Profile to remove</param>
        protected override void OnRemoveAsync(Profile entry)
        {
            throw new NotSupportedException("Remove not supported on Profile Collection");
        }

        /// <summary>
        /// From the given profile collection retreive the specific profile of the type.
        /// </summary>
        /// <typeparam name="TProfile">Type of profile</typeparam>
        /// <returns>specific profile</returns>
        public TProfile GetProfile<TProfile>()
            where TProfile : ProfileBase
        {
            // From Type get to the ProfileResource Type.
            ProfileResource.ProfileType resourceProfileType = this.GetProfileType(typeof(TProfile));

            // Stays null when no entry has the requested type. It is also null when the matching
            // entry's ProfileInfo is not a TProfile, because of the as cast.
            TProfile profile = default(TProfile);
            foreach (Profile entry in this.Entries)
            {
                if (entry.Resource.Type == resourceProfileType)
                {
                    profile = entry.Resource.ProfileInfo as TProfile;
                    // Stops at the first match, so later entries of the same type are ignored.
                    break;
                }
            }

            return profile;
        }

        /// <summary>
        /// Gets the profile resource type for the given Profile System type
        /// </summary>
        /// <param name="type">type of profile</param>
        /// <returns>resource profile type.</returns>
        private ProfileResource.ProfileType GetProfileType(Type type)
        {
            // Exact type checks against five known profile classes. A subclass of any of them, or
            // ProfileBase itself, falls through to the ArgumentException.
            if (type == typeof(AboutYouProfile))
            {
                return ProfileResource.ProfileType.AboutYou;
            }
            else if (type == typeof(ContactProfile))
            {
                return ProfileResource.ProfileType.ContactInfo;
            }
            else if (type == typeof(GeneralProfile))
            {
                return ProfileResource.ProfileType.General;
            }
            else if (type == typeof(InterestsProfile))
            {
                return ProfileResource.ProfileType.Interests;
            }
            else if (type == typeof(WorkProfile))
            {
                return ProfileResource.ProfileType.WorkInfo;
            }

            throw new ArgumentException("input type is not a known type");
        }
    }
}

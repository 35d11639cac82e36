/*
 * The profile kinds a ProfileResource carries in its content (see ProfileResource.ProfileType),
 * with their common base, and that content itself.
 */
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Common base of the profile kinds held in ProfileResource.ProfileInfo.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ProfileBase")]
    public abstract class ProfileBase
    {
        internal ProfileBase()
        {
        }
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "AboutYouProfile")]
    public sealed class AboutYouProfile : ProfileBase
    {
        internal AboutYouProfile()
        {
        }
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "ContactProfile")]
    public sealed class ContactProfile : ProfileBase
    {
        internal ContactProfile()
        {
        }
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "WorkProfile")]
    public sealed class WorkProfile : ProfileBase
    {
        internal WorkProfile()
        {
        }
    }

    /// <summary>
    /// Content of a profile resource: which kind of profile it is and its details.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "ProfileContent")]
    internal sealed class ProfileResourceContent : ResourceContent
    {
        [DataMember(EmitDefaultValue = false, Name = "ProfileType")]
        internal ProfileResource.ProfileType ProfileType;

        [DataMember(EmitDefaultValue = false, Name = "ProfileBase")]
        internal ProfileBase ProfileInfo;
    }
}

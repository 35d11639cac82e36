/*
 * Small value types of the resource model: how an authentication token is sent, the form user data
 * is stored in, a member's role and a contact's gender. Enum members travel by name.
 */
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Kind of token handed to the service; each caller decides from it which header carries the
    /// token (Authorization, LiveFX-Local-Authenticator or AppDelegationToken).
    /// </summary>
    public enum AuthenticationTokenType
    {
        UserToken,
        Liveletoken,
        Combined
    }

    /// <summary>
    /// Format of a stored user data buffer.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Infoset")]
    public enum Infoset
    {
        [EnumMember]
        JXml,

        [EnumMember]
        Json
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "RoleType")]
    public enum RoleType
    {
        [EnumMember]
        Reader,

        [EnumMember]
        Author,

        [EnumMember]
        Full
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "GenderType")]
    public enum GenderType
    {
        [EnumMember]
        Unspecified,

        [EnumMember]
        Male,

        [EnumMember]
        Female
    }
}

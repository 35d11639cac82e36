using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Resource content for subscription resource.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "SubscriptionContent")]
    internal class SubscriptionResourceContent : ResourceContent
    {
        /// <summary>
        /// Subscription expiration duration.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ExpirationDuration")]
        internal short ExpirationDuration;

        /// <summary>
        /// ETag of subscription resource.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ETag")]
        internal string ResourceEntityTag;
    }
}

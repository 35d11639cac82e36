/*
 * Content of a notification queue resource: the queue's watermark and its expiration duration.
 */
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "NotificationQueueContent")]
    internal class NotificationQueueResourceContent : ResourceContent
    {
        [DataMember(EmitDefaultValue = false, Name = "Watermark")]
        internal string Watermark;

        /// <summary>
        /// Expiration duration in seconds.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "ExpirationDuration")]
        internal short ExpirationDuration;
    }
}

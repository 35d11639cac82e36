using System;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Provides a resource content for the notification resource.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "NotificationContent")]
    internal class NotificationResourceContent : ResourceContent
    {
        /// <summary>
        /// The type of the notification.
        /// </summary>
        [DataMember(Name = "NotificationType")]
        internal NotificationResource.NotificationType Type;

        /// <summary>
        /// The watermark of this notification.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "Watermark")]
        internal string Watermark = string.Empty;
    }
}

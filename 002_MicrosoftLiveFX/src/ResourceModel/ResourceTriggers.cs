/*
 * Holds the six optional scripts a resource can carry, one before and one after each of create,
 * update and delete, as a Triggers data contract. The Order values fix the element order on
 * serialization from PreCreate to PostDelete, and EmitDefaultValue false leaves out any trigger
 * that is null. Code in the same assembly can set the internal fields directly. The public
 * properties pass through to those same fields without checks, so assigning null removes a
 * trigger.
 */
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Scripting;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Provides an object model around a resource's triggers
    /// </summary>
    [DataContract(Name = "Triggers", Namespace = "http://user.windows.net")]
    public sealed class ResourceTriggers
    {
        /// <summary>
        /// Defines the precreateTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PreCreateTrigger", Order = 1)]
        internal ResourceScript precreateTrigger;

        /// <summary>
        /// Defines the postcreateTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PostCreateTrigger", Order = 2)]
        internal ResourceScript postcreateTrigger;

        /// <summary>
        /// Defines the preupdateTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PreUpdateTrigger", Order = 3)]
        internal ResourceScript preupdateTrigger;

        /// <summary>
        /// Defines the postupdateTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PostUpdateTrigger", Order = 4)]
        internal ResourceScript postupdateTrigger;

        /// <summary>
        /// Defines the predeleteTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PreDeleteTrigger", Order = 5)]
        internal ResourceScript predeleteTrigger;

        /// <summary>
        /// Defines the postdeleteTrigger script
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PostDeleteTrigger", Order = 6)]
        internal ResourceScript postdeleteTrigger;

        /// <summary>
        /// Gets or sets PreCreateTrigger
        /// </summary>
        public ResourceScript PreCreateTrigger
        {
            // Null means no pre-create trigger, and such a trigger is then left out of the
            // serialized Triggers element.
            get { return precreateTrigger; }
            set { precreateTrigger = value; }
        }

        /// <summary>
        /// Gets or sets PostCreateTrigger
        /// </summary>
        public ResourceScript PostCreateTrigger
        {
            get { return postcreateTrigger; }
            set { postcreateTrigger = value; }
        }

        /// <summary>
        /// Gets or sets PreUpdateTrigger
        /// </summary>
        public ResourceScript PreUpdateTrigger
        {
            get { return preupdateTrigger; }
            set { preupdateTrigger = value; }
        }

        /// <summary>
        /// Gets or sets PostUpdateTrigger
        /// </summary>
        public ResourceScript PostUpdateTrigger
        {
            get { return postupdateTrigger; }
            set { postupdateTrigger = value; }
        }

        /// <summary>
        ///  Gets or sets PreDeleteTrigger
        /// </summary>
        public ResourceScript PreDeleteTrigger
        {
            // Only the fields carry DataMember attributes and the properties are not serialized
            // themselves. Changing a field's Name value therefore changes the wire format, while
            // renaming the property does not.
            get { return predeleteTrigger; }
            set { predeleteTrigger = value; }
        }

        /// <summary>
        /// Gets or sets PostDeleteTrigger
        /// </summary>
        public ResourceScript PostDeleteTrigger
        {
            // PostDeleteTrigger is written last because its Order is 6.
            get { return postdeleteTrigger; }
            set { postdeleteTrigger = value; }
        }
    }
}

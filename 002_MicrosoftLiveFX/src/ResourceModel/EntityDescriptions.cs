/*
 * The descriptions the resource types build for themselves: each names the resource it is
 * registered under and pairs its public link properties with their relation names. Building one
 * registers it in EntityDescriptions, which hands back the entry for a type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using Microsoft.LiveFX.ResourceModel.Services;

namespace Microsoft.LiveFX.ResourceModel
{
    /// <summary>
    /// Describes a resource type: the name it is registered under and its link properties. A data
    /// contract, under a name of its own, as it stands in Resource.KnownTypes.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "EntityDescription")]
    public sealed class ResourceDescription
    {
        private readonly List<LinkPropertyDescription> properties = new List<LinkPropertyDescription>();

        /// <summary>
        /// Describes a resource type under its own name and registers it.
        /// </summary>
        public ResourceDescription(Type resourceType)
            : this(resourceType.Name, resourceType, resourceType.BaseType, true, null)
        {
        }

        /// <summary>
        /// Describes resourceType under name, with the given link properties (none when null), and
        /// registers it in EntityDescriptions when register is set.
        /// </summary>
        public ResourceDescription(string name, Type resourceType, Type baseType, bool register, IEnumerable<LinkPropertyDescription> properties)
        {
            this.Name = name;
            if (properties != null)
            {
                this.properties.AddRange(properties);
            }

            if (register)
            {
                EntityDescriptions.Register(resourceType, this);
            }
        }

        public string Name { get; private set; }

        public ReadOnlyCollection<LinkPropertyDescription> Properties
        {
            get { return this.properties.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a link property and returns this description, so calls can be chained.
        /// </summary>
        public ResourceDescription AddProperty(LinkPropertyDescription property)
        {
            this.properties.Add(property);
            return this;
        }
    }

    /// <summary>
    /// Pairs a public link property of a resource with the relation name of its link.
    /// </summary>
    public sealed class LinkPropertyDescription
    {
        public LinkPropertyDescription(string propertyName, string relation)
        {
            this.PropertyName = propertyName;
            this.Relation = relation;
        }

        public string PropertyName { get; private set; }

        public string Relation { get; private set; }
    }
}

namespace Microsoft.LiveFX.ResourceModel.Services
{
    /// <summary>
    /// The registered description of each resource type.
    /// </summary>
    public static class EntityDescriptions
    {
        private static readonly Dictionary<Type, ResourceDescription> descriptions = new Dictionary<Type, ResourceDescription>();

        /// <summary>
        /// The description registered for the type; a type not yet registered gets one under its
        /// own name.
        /// </summary>
        public static ResourceDescription GetDescription(Type resourceType)
        {
            lock (descriptions)
            {
                ResourceDescription description;
                return descriptions.TryGetValue(resourceType, out description) ? description : new ResourceDescription(resourceType);
            }
        }

        internal static void Register(Type resourceType, ResourceDescription description)
        {
            lock (descriptions)
            {
                descriptions[resourceType] = description;
            }
        }
    }
}

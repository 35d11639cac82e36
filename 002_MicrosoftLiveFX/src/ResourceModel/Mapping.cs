/*
 * Models a folder-to-feed mapping resource in two shapes. Callers use a dictionary keyed by feed
 * Uri, while DataContract serialization uses a flat list of contract objects. MappingResource
 * reads and writes its settings through a MappingResourceContent taken from the base
 * ResourceContent, and its getters fall back to defaults when that content is null.
 * MappingResourceContent rebuilds one shape from the other each time its serialized property is
 * read or set. Mesh object and device links travel as syndication links.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;

using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    public sealed class DataFeedMapping
    {
        /// <summary>
        /// Readonly, so a mapping's local path is fixed once it is constructed; changing it means
        /// building a new DataFeedMapping.
        /// </summary>
        public readonly string LocalPath;

        /// <summary>
        /// Stays null until DeviceSettings is first read, so mappings without settings carry no
        /// dictionary. DataContractDataFeedMapping reads this field directly, so serializing never
        /// creates one.
        /// </summary>
        internal Dictionary<string, string> deviceSettings = null;

        public DataFeedMapping(string localPath)
        {
            this.LocalPath = localPath;
        }

        /// <summary>
        /// The dictionary is stored as given, not copied. Later changes by the caller show through,
        /// and its key comparer is the caller's rather than the ordinal one the getter would
        /// create.
        /// </summary>
        public DataFeedMapping(string localPath, Dictionary<string, string> deviceSettings)
            : this(localPath)
        {
            this.deviceSettings = deviceSettings;
        }

        public Dictionary<string, string> DeviceSettings
        {
            get
            {
                if (this.deviceSettings == null)
                {
                    this.deviceSettings = new Dictionary<string, string>(StringComparer.Ordinal);
                }

                return this.deviceSettings;
            }
        }
    }

    [DataContract(Namespace = "http://user.windows.net", Name = "Mapping")]
    public sealed class MappingResource : Resource
    {
        [DataMember(Name = "GhostingPolicy", EmitDefaultValue = true)]
        public GhostingPolicy Ghosting
        {
            // With null content, reads return UnghostedByDefault, which is also the enum's zero
            // value.
            get { return this.IsContentNull ? GhostingPolicy.UnghostedByDefault : this.Content.GhostingPolicy; }
            set { this.Content.GhostingPolicy = value; }
        }

        [DataMember(Name = "MappingType", EmitDefaultValue = false)]
        public MappingType Type
        {
            // Device is reported when content is null. The setter is internal, so code outside
            // this assembly cannot change the mapping type.
            get { return this.IsContentNull ? MappingType.Device : this.Content.MappingType; }
            internal set { this.Content.MappingType = value; }
        }

        public Uri MeshObjectLink
        {
            // The stored value is whatever MakeBaseRelativeUrl returned, so each read resolves it
            // again against the current BaseUri.
            get { return GetAbsoluteUri(this.BaseUri, this.meshObjectLink); }
            set { this.meshObjectLink = MakeBaseRelativeUrl(this.BaseUri, value); }
        }

        public Uri DeviceLink
        {
            get { return GetAbsoluteUri(this.BaseUri, this.deviceLink); }
            set { this.deviceLink = MakeBaseRelativeUrl(this.BaseUri, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Review : this value needs to be serialized properly")]
        [DataContract(Namespace = "http://user.windows.net", Name = "GhostingPolicy")]
        public enum GhostingPolicy
        {
            [EnumMember]
            UnghostedByDefault = 0,
            [EnumMember]
            GhostedByDefault = 1,
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Review : this value needs to be serialized properly")]
        [SuppressMessage("Microsoft.Design", "CA1027", Justification = "Review : Internal Definition")]
        [DataContract(Namespace = "http://user.windows.net", Name = "MappingType")]
        public enum MappingType
        {
            /// <summary>
            /// The Type member uses EmitDefaultValue = false, so Device (0) is never written and
            /// reads back as the default 0, while Cloud (1) is written explicitly.
            /// </summary>
            [EnumMember]
            Device = 0,
            [EnumMember]
            Cloud = 1,
        }

        /// <summary>
        /// One key/value pair of device settings; the settings dictionary is flattened into a list
        /// of these for serialization.
        /// </summary>
        [DataContract(Namespace = "http://user.windows.net", Name = "DeviceSetting")]
        internal sealed class DataContractDeviceSetting
        {
            [DataMember(Name = "Key", EmitDefaultValue = false)]
            internal string Key;

            [DataMember(Name = "Value", EmitDefaultValue = false)]
            internal string Value;

            internal DataContractDeviceSetting(string key, string value)
            {
                this.Key = key;
                this.Value = value;
            }
        }

        [DataContract(Namespace = "http://user.windows.net", Name = "DataFeedMapping")]
        internal sealed class DataContractDataFeedMapping
        {
            [DataMember(Name = "FeedUrl", EmitDefaultValue = false)]
            internal Uri FeedUrl;

            [DataMember(Name = "LocalPath", EmitDefaultValue = false)]
            internal string LocalPath;

            [DataMember(Name = "DeviceSettings", EmitDefaultValue = false)]
            internal List<DataContractDeviceSetting> DeviceSettings;

            internal DataContractDataFeedMapping(Uri feedUrl, DataFeedMapping mapping)
            {
                this.FeedUrl = feedUrl;
                this.LocalPath = mapping.LocalPath;
                // Missing or empty settings leave DeviceSettings null, so the member is omitted
                // from the output instead of being written as an empty list.
                if (mapping.deviceSettings != null && mapping.deviceSettings.Count > 0)
                {
                    this.DeviceSettings = new List<DataContractDeviceSetting>(mapping.deviceSettings.Count);
                    foreach (KeyValuePair<string, string> pair in mapping.deviceSettings)
                    {
                        this.DeviceSettings.Add(new DataContractDeviceSetting(pair.Key, pair.Value));
                    }
                }
            }

            internal DataFeedMapping ToDataFeedMapping()
            {
                DataFeedMapping df = new DataFeedMapping(this.LocalPath);
                if (this.DeviceSettings != null && this.DeviceSettings.Count > 0)
                {
                    // Reading the property creates the ordinal-keyed dictionary, and this happens
                    // only when there is at least one setting to store.
                    IDictionary<string, string> settings = df.DeviceSettings;
                    foreach (MappingResource.DataContractDeviceSetting device in this.DeviceSettings)
                    {
                        // Assigning through the indexer means a key listed twice keeps its last
                        // value instead of throwing, as Add would.
                        settings[device.Key] = device.Value;
                    }
                }

                return df;
            }
        }

        static readonly ResourceDescription Description = new ResourceDescription(typeof(MappingResource));

        [DataMember(Name = "MeshObjectLink", EmitDefaultValue = false)]
        internal Uri meshObjectLink;

        [DataMember(Name = "DeviceLink", EmitDefaultValue = false)]
        internal Uri deviceLink;

        public MappingResource()
        {
        }

        public MappingResource(string title)
            : base(title)
        {
        }

        public MappingResource(SyndicationItem source)
            : base(source)
        {
        }

        public bool IsMappedToCloud
        {
            get
            {
                return !this.IsContentNull && (this.Content.MappingType == MappingType.Cloud);
            }
        }

        public Dictionary<Uri, DataFeedMapping> DataFeedMappings
        {
            get
            {
                // When the content holds no dictionary, a read creates an empty one and stores it
                // in content, so entries added to the returned object are kept.
                if (this.IsContentNull || this.Content.Mappings == null)
                {
                    this.Content.Mappings = new Dictionary<Uri, DataFeedMapping>();
                }

                return this.Content.Mappings;
            }
        }

        /// <summary>
        /// The serialized view of DataFeedMappings. Each read builds a new list from the content's
        /// dictionary and each write replaces that dictionary, so editing a returned list changes
        /// nothing.
        /// </summary>
        [DataMember(Name = "DataFeedMappings", EmitDefaultValue = false)]
        internal List<DataContractDataFeedMapping> DataContractDataFeedMappings
        {
            get
            {
                if (this.IsContentNull)
                {
                    return null;
                }

                return this.Content.DataContractMappings;
            }

            set
            {
                this.Content.DataContractMappings = value;
            }
        }

        MappingResourceContent Content
        {
            // The cast holds for content produced by CreateContent or LoadSyndicationContent,
            // because both produce MappingResourceContent.
            get { return (MappingResourceContent)this.ResourceContent; }
        }

        protected override void SaveSyndicationLinks(Collection<SyndicationLink> links)
        {
            // Each link is added only when it is set. Relationship type and title share one value,
            // and LoadSyndicationLink matches on that value when reading back.
            if (this.meshObjectLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.meshObjectLink, "LiveFX/MeshObject", "LiveFX/MeshObject", "application/atom+xml;type=entry", 0));
            }

            if (this.deviceLink != null)
            {
                SyndicationHelper.SetLink(links, new SyndicationLink(this.deviceLink, "LiveFX/Device", "LiveFX/Device", "application/atom+xml;type=entry", 0));
            }

            base.SaveSyndicationLinks(links);
        }

        internal override ResourceContent CreateContent()
        {
            return new MappingResourceContent();
        }

        protected override bool LoadSyndicationLink(SyndicationLink link)
        {
            // Relationship types match ignoring case. Returning true tells the caller the link was
            // consumed, and every other link is passed to the base class.
            if (!string.IsNullOrEmpty(link.RelationshipType))
            {
                if (link.RelationshipType.Equals("LiveFX/MeshObject", StringComparison.OrdinalIgnoreCase))
                {
                    // Assigning through the property stores the link in its base-relative form,
                    // just as a caller's assignment would.
                    this.MeshObjectLink = this.GetAbsoluteUri(link);
                    return true;
                }
                else if (link.RelationshipType.Equals("LiveFX/Device", StringComparison.OrdinalIgnoreCase))
                {
                    this.DeviceLink = this.GetAbsoluteUri(link);
                    return true;
                }
            }

            return base.LoadSyndicationLink(link);
        }

        internal override ResourceContent LoadSyndicationContent(SyndicationItem item)
        {
            return this.ReadFromXmlSyndicationContent<MappingResourceContent>(item.Content);
        }
    }

    /// <summary>
    /// The serialized body of a mapping resource. Mappings holds the working dictionary but is not
    /// itself a data member; it reaches the output only through DataContractMappings.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "MappingContent")]
    sealed class MappingResourceContent : ResourceContent
    {
        [DataMember(Name = "MappingType", EmitDefaultValue = false)]
        internal MappingResource.MappingType MappingType;

        /// <summary>
        /// EmitDefaultValue = true keeps UnghostedByDefault (0) in the output, whereas MappingType
        /// leaves its default Device out.
        /// </summary>
        [DataMember(Name = "GhostingPolicy", EmitDefaultValue = true)]
        internal MappingResource.GhostingPolicy GhostingPolicy;

        internal Dictionary<Uri, DataFeedMapping> Mappings;

        [DataMember(Name = "DataFeedMappings", EmitDefaultValue = false)]
        internal List<MappingResource.DataContractDataFeedMapping> DataContractMappings
        {
            get 
            {
                if (this.Mappings == null || this.Mappings.Count <= 0)
                {
                    return null;
                }

                List<MappingResource.DataContractDataFeedMapping> dataContractData = new List<MappingResource.DataContractDataFeedMapping>(this.Mappings.Count);
                foreach (KeyValuePair<Uri, DataFeedMapping> pair in this.Mappings)
                {
                    dataContractData.Add(new MappingResource.DataContractDataFeedMapping(pair.Key, pair.Value));
                }

                return dataContractData;
            }

            set 
            {
                // Null or empty input resets Mappings to null rather than to an empty dictionary;
                // DataFeedMappings creates a new one when it is next read.
                if (value == null || value.Count <= 0)
                {
                    this.Mappings = null;
                    return;
                }

                this.Mappings = new Dictionary<Uri, DataFeedMapping>(value.Count);
                foreach (MappingResource.DataContractDataFeedMapping dataContract in value)
                {
                    // Entries that share a FeedUrl collapse into one: two entries for the same
                    // feed leave only the second one's local path and settings.
                    this.Mappings[dataContract.FeedUrl] = dataContract.ToDataFeedMapping();
                }
            }
        }

        public MappingResourceContent()
        {
        }
    }
}

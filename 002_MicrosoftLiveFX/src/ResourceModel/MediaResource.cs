/*
 * Describes one stored media item: its identity, size, type, timestamps and local sync state,
 * serialized with DataContract. Every serialized member is a property over a private field. The
 * two timestamps are kept as DateTimeOffset for callers but serialized through UTC DateTime
 * properties. Instances come from the internal constructors, either built from the identifying
 * values or copied from another item.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Syndication;
using System.Security.Cryptography;
using System.Xml;

using Microsoft.LiveFX.ResourceModel.Description;

namespace Microsoft.LiveFX.ResourceModel
{
    [DataContract(Namespace = "http://user.windows.net", Name = "MediaResource")]
    public sealed class MediaResource
    {
        internal MediaResource(string hash, Guid id, long length, string mimeType, string name)
        {
            this.hash = hash;
            this.id = id;
            this.length = length;
            this.mediaType = mimeType;
            this.name = name;
        }

        /// <summary>
        /// Copies the identifying values through the first constructor and then the remaining
        /// fields. The Uri and string values end up shared between the two objects.
        /// </summary>
        internal MediaResource(MediaResource source) :
            this(source.hash, source.id, source.length, source.mediaType, source.name)
        {
            this.attributes = source.attributes;
            this.publishedDate = source.PublishDate;
            this.lastUpdatedTime = source.LastUpdatedTime;
            this.mappingsLink = source.mappingsLink;
            this.localPath = source.localPath;
            this.conflictPath = source.conflictPath;
            this.isGhosted = source.isGhosted;
            this.isUploaded = source.isUploaded;
            this.downloadInProgress = source.downloadInProgress;
        }

        /// <summary>
        /// Although internal, this is still a data member, so the hash is serialized even though
        /// only internal code can read it.
        /// </summary>
        [DataMember(Name = "Hash", EmitDefaultValue = false)]
        internal string Hash
        {
            get { return this.hash; }
            set { this.hash = value; }
        }

        [DataMember(Name = "Id", EmitDefaultValue = false)]
        public Guid Id
        {
            get { return this.id; }
            internal set { this.id = value; }
        }

        [DataMember(Name = "Length", EmitDefaultValue = false)]
        public long Length
        {
            get { return this.length; }
            internal set { this.length = value; }
        }

        [DataMember(Name = "MediaType", EmitDefaultValue = false)]
        public string MediaType
        {
            get { return this.mediaType; }
            internal set { this.mediaType = value; }
        }

        [DataMember(Name = "Name", EmitDefaultValue = false)]
        public string Name
        {
            get { return this.name; }
            internal set { this.name = value; }
        }

        [DataMember(Name = "Attributes", EmitDefaultValue = false)]
        public FileAttributes Attributes
        {
            get { return this.attributes; }
            internal set { this.attributes = value; }
        }

        [DataMember(Name = "MappingsLink", EmitDefaultValue = false)]
        internal Uri MappingsLink
        {
            get { return this.mappingsLink; }
            set { this.mappingsLink = value; }
        }

        [DataMember(Name = "LastUpdatedTime", EmitDefaultValue = false)]
        internal DateTime DataContractLastUpdatedTime
        {
            // Serialized as UTC: an update time of 10:00 +02:00 is written as 08:00, and the
            // setter reads it back as 08:00 +00:00, the same instant without the original offset.
            get {return this.lastUpdatedTime.UtcDateTime;}
            // The setter treats the value as UTC. A value of DateTimeKind.Local on a machine whose
            // offset is not zero makes the DateTimeOffset constructor throw.
            set {this.lastUpdatedTime = new DateTimeOffset(value, TimeSpan.Zero);}
        }

        public DateTimeOffset LastUpdatedTime
        {
            get {return this.lastUpdatedTime;}
            internal set { this.lastUpdatedTime = value;}
        }

        [DataMember(Name = "PublishDate", EmitDefaultValue = false)]
        internal DateTime DataContractPublishDate
        {
            get { return this.publishedDate.UtcDateTime; }
            // Works like DataContractLastUpdatedTime: the date is written as its UTC instant and
            // read back with a zero offset.
            set { this.publishedDate = new DateTimeOffset(value, TimeSpan.Zero); }
        }

        public DateTimeOffset PublishDate
        {
            get { return this.publishedDate; }
            internal set { this.publishedDate = value; }
        }

        [DataMember(Name = "LocalPath", EmitDefaultValue = false)]
        public string LocalPath
        {
            get { return this.localPath; }
            internal set { this.localPath = value; }
        }

        [DataMember(Name = "ConflictPath", EmitDefaultValue = false)]
        public string ConflictPath
        {
            get { return this.conflictPath; }
            internal set { this.conflictPath = value; }
        }

        /// <summary>
        /// With EmitDefaultValue = false, these flags are written only when true, and a missing
        /// flag reads back as false.
        /// </summary>
        [DataMember(Name = "IsGhosted", EmitDefaultValue = false)]
        public bool IsGhosted
        {
            get { return this.isGhosted; }
            internal set { this.isGhosted = value; }
        }

        [DataMember(Name = "IsUploaded", EmitDefaultValue = false)]
        public bool IsUploaded
        {
            get { return this.isUploaded; }
            internal set { this.isUploaded = value; }
        }

        [DataMember(Name = "DownloadInProgress", EmitDefaultValue = false)]
        public bool DownloadInProgress
        {
            get { return this.downloadInProgress; }
            internal set { this.downloadInProgress = value; }
        }

        private static readonly XmlQualifiedName EnclosureIdAttributeName = new XmlQualifiedName("Id", "http://schemas.live.com/2007/01/");
        private string hash;
        /// <summary>
        /// Guid.Empty equals the type's default, so an unset Id is left out of the output.
        /// </summary>
        private Guid id = Guid.Empty;
        private long length;
        private string mediaType;
        private string name;
        private FileAttributes attributes = 0;
        /// <summary>
        /// Both times start at the moment of construction. DataContract deserialization runs
        /// neither constructors nor field initializers, so a timestamp missing from the input stays
        /// at the DateTimeOffset default.
        /// </summary>
        private DateTimeOffset publishedDate = DateTimeOffset.UtcNow;
        private DateTimeOffset lastUpdatedTime = DateTimeOffset.UtcNow;
        private Uri mappingsLink;
        private string localPath;
        private string conflictPath;
        private bool isGhosted;
        private bool isUploaded;
        private bool downloadInProgress;
    }
}

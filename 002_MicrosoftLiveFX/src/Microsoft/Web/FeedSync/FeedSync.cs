/*
 * FeedSync (Simple Sharing Extensions for Atom and RSS) item metadata. A Sync holds an item's sx:sync
 * element: its id, update count, deleted and noconflicts flags, its sx:history records (newest
 * first) and, under sx:conflicts, the conflicting versions of the item, which an
 * IConflictItemFormatter reads and writes in the feed's own format. DataContract.Sync is the same
 * data in a form the data contract serializers can write as plain XML or JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Microsoft.Web.FeedSync
{
    /// <summary>
    /// An item that carries FeedSync metadata.
    /// </summary>
    public interface IFeedSyncItem
    {
        Sync Sync { get; set; }
    }

    /// <summary>
    /// Reads and writes the conflicting versions of an item held in sx:conflicts.
    /// </summary>
    public interface IConflictItemFormatter
    {
        IFeedSyncItem ReadXml(XmlReader reader);

        void WriteXml(IFeedSyncItem item, XmlWriter writer);
    }

    /// <summary>
    /// One sx:history record: the sequence of an update, when and by whom it was made.
    /// </summary>
    [DataContractAttribute(Namespace = Sync.Namespace, Name = "History")]
    public sealed class History
    {
        [DataMember(Name = "Sequence")]
        private uint sequence;

        [DataMember(EmitDefaultValue = false, Name = "When")]
        private DateTimeOffset? when;

        [DataMember(EmitDefaultValue = false, Name = "By")]
        private string by;

        public History(uint sequence, DateTimeOffset? when, string by)
        {
            this.sequence = sequence;
            this.when = when;
            this.by = by;
        }

        public uint Sequence
        {
            get { return this.sequence; }
        }

        public DateTimeOffset? When
        {
            get { return this.when; }
        }

        public string By
        {
            get { return this.by; }
        }

        /// <summary>
        /// FeedSync subsumption: a record with a by is subsumed by one of the same by with an equal or
        /// higher sequence; a record without a by only by one with the same when and sequence.
        /// </summary>
        public bool IsSubsumedBy(History history)
        {
            if (!string.IsNullOrEmpty(this.by))
            {
                return this.by == history.by && history.sequence >= this.sequence;
            }

            return this.when == history.when && this.sequence == history.sequence;
        }
    }

    /// <summary>
    /// The sx:sync metadata of an item. WriteXml writes the attributes and children into an
    /// sx:sync element the caller has started; ReadXml reads a whole sx:sync element.
    /// </summary>
    public sealed class Sync : IXmlSerializable
    {
        internal const string Namespace = "http://feedsync.org/2007/feedsync";

        private string id;
        private uint updates;
        private bool deleted;
        private bool noConflicts;
        private List<History> histories = new List<History>();
        private List<IFeedSyncItem> conflicts = new List<IFeedSyncItem>();

        public Sync(string id, uint updates)
        {
            this.id = id;
            this.updates = updates;
        }

        public Sync(IConflictItemFormatter conflictItemFormatter, XmlReader reader)
        {
            this.ConflictItemFormatter = conflictItemFormatter;
            this.ReadXml(reader);
        }

        internal Sync(string id, uint updates, bool deleted, bool noConflicts, List<History> histories, List<IFeedSyncItem> conflicts)
            : this(id, updates)
        {
            this.deleted = deleted;
            this.noConflicts = noConflicts;
            this.histories = histories ?? this.histories;
            this.conflicts = conflicts ?? this.conflicts;
        }

        public string Id
        {
            get { return this.id; }
        }

        public uint Updates
        {
            get { return this.updates; }
            set { this.updates = value; }
        }

        public bool Deleted
        {
            get { return this.deleted; }
            set { this.deleted = value; }
        }

        internal bool NoConflicts
        {
            get { return this.noConflicts; }
        }

        /// <summary>
        /// The update history, newest first.
        /// </summary>
        public IList<History> Histories
        {
            get { return this.histories; }
        }

        /// <summary>
        /// The newest history record, or null when there is none.
        /// </summary>
        public History TopMostHistory
        {
            get { return this.histories.Count > 0 ? this.histories[0] : null; }
        }

        public IList<IFeedSyncItem> Conflicts
        {
            get { return this.conflicts; }
        }

        /// <summary>
        /// Reads and writes the items in sx:conflicts.
        /// </summary>
        public IConflictItemFormatter ConflictItemFormatter { get; set; }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            this.id = reader.GetAttribute("id");
            this.updates = XmlConvert.ToUInt32(reader.GetAttribute("updates") ?? "0");
            this.deleted = XmlConvert.ToBoolean(reader.GetAttribute("deleted") ?? "false");
            this.noConflicts = XmlConvert.ToBoolean(reader.GetAttribute("noconflicts") ?? "false");
            this.histories.Clear();
            this.conflicts.Clear();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "history" && reader.NamespaceURI == Namespace)
                {
                    string when = reader.GetAttribute("when");
                    this.histories.Add(new History(
                        XmlConvert.ToUInt32(reader.GetAttribute("sequence")),
                        when == null ? (DateTimeOffset?)null : XmlConvert.ToDateTimeOffset(when),
                        reader.GetAttribute("by")));
                    reader.Skip();
                }
                else if (reader.LocalName == "conflicts" && reader.NamespaceURI == Namespace && !reader.IsEmptyElement)
                {
                    reader.Read();
                    while (reader.MoveToContent() == XmlNodeType.Element)
                    {
                        this.conflicts.Add(this.ConflictItemFormatter.ReadXml(reader));
                    }

                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("id", this.id);
            writer.WriteAttributeString("updates", XmlConvert.ToString(this.updates));
            writer.WriteAttributeString("deleted", XmlConvert.ToString(this.deleted));
            if (this.noConflicts)
            {
                writer.WriteAttributeString("noconflicts", "true");
            }

            foreach (History history in this.histories)
            {
                writer.WriteStartElement("history", Namespace);
                writer.WriteAttributeString("sequence", XmlConvert.ToString(history.Sequence));
                if (history.When != null)
                {
                    writer.WriteAttributeString("when", XmlConvert.ToString(history.When.Value.UtcDateTime, XmlDateTimeSerializationMode.Utc));
                }

                if (history.By != null)
                {
                    writer.WriteAttributeString("by", history.By);
                }

                writer.WriteEndElement();
            }

            if (this.conflicts.Count > 0)
            {
                writer.WriteStartElement("conflicts", Namespace);
                foreach (IFeedSyncItem item in this.conflicts)
                {
                    this.ConflictItemFormatter.WriteXml(item, writer);
                }

                writer.WriteEndElement();
            }
        }
    }
}

namespace Microsoft.Web.FeedSync.DataContract
{
    /// <summary>
    /// Data contract form of a Sync; the conflicting items are written as the known types they are.
    /// </summary>
    [DataContractAttribute(Namespace = FeedSync.Sync.Namespace, Name = "Sync")]
    internal sealed class Sync
    {
        [DataMember(Name = "Id")]
        private string id;

        [DataMember(Name = "Updates")]
        private uint updates;

        [DataMember(EmitDefaultValue = false, Name = "Deleted")]
        private bool deleted;

        [DataMember(EmitDefaultValue = false, Name = "NoConflicts")]
        private bool noConflicts;

        [DataMember(EmitDefaultValue = false, Name = "Histories")]
        private List<History> histories;

        [DataMember(EmitDefaultValue = false, Name = "Conflicts")]
        private List<object> conflicts;

        internal Sync(FeedSync.Sync sync)
        {
            this.id = sync.Id;
            this.updates = sync.Updates;
            this.deleted = sync.Deleted;
            this.noConflicts = sync.NoConflicts;
            this.histories = new List<History>(sync.Histories);
            if (sync.Conflicts.Count > 0)
            {
                this.conflicts = new List<object>(sync.Conflicts);
            }
        }

        internal FeedSync.Sync ToSync()
        {
            return new FeedSync.Sync(this.id, this.updates, this.deleted, this.noConflicts, this.histories,
                this.conflicts == null ? null : this.conflicts.ConvertAll(item => (IFeedSyncItem)item));
        }
    }
}

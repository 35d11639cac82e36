/*
 * Round-trip tests for the resource model's formats. A collection of mesh objects, a service
 * document and a single resource are saved in Atom, RSS, plain XML or JSON, loaded back and
 * compared with the values put in. Saved and Written return a stream or reader positioned at the
 * start of what a save wrote, so each load reads exactly that output. The last test covers the
 * converters between JSON and its XML form, including null and empty input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Syndication;
using System.Text;
using System.Xml;
using Microsoft.LiveFX.ResourceModel;
using Xunit;

namespace Tests.ResourceModel
{
    public class FeedFormatTests
    {
        static readonly Uri Base = new Uri("http://127.0.0.1:8797/V4.0/");

        /// <summary>
        /// Rewinds after saving; without it a load would start at the end of the stream and read
        /// nothing.
        /// </summary>
        static MemoryStream Saved(Action<Stream> save)
        {
            var stream = new MemoryStream();
            save(stream);
            stream.Position = 0;
            return stream;
        }

        static XmlReader Written(Action<XmlWriter> save)
        {
            // Disposing the writer flushes it before the reader is built, and by default an
            // XmlWriter leaves the underlying stream open for reading.
            return XmlReader.Create(Saved((Stream stream) => { using (XmlWriter w = XmlWriter.Create(stream)) save(w); }));
        }

        [Fact]
        public void CollectionComesBackFromEveryFormat()
        {
            var items = new List<SyndicationItem>();
            foreach (string name in new[] { "Alpha", "Beta" })
            {
                var entry = new MeshObjectResource { Title = name, Type = "LiveMeshFolder" };
                entry.SelfLink = new Uri(Base, "Mesh/MeshObjects/" + name);
                entry.Categories.Add(new SyndicationCategory("Folder", "urn:kind", null));
                items.Add(entry.ToSyndicationItem());
            }
            // The feed also carries a self link and a next link with $skip=2; every format must
            // keep the next link and both items.
            var feed = new SyndicationFeed("Mesh objects", "all of them", null, "urn:feed", new DateTimeOffset(2009, 1, 2, 0, 0, 0, TimeSpan.Zero), items);
            feed.Links.Add(new SyndicationLink(new Uri(Base, "Mesh/MeshObjects"), "self", null, null, 0));
            feed.Links.Add(new SyndicationLink(new Uri(Base, "Mesh/MeshObjects?$skip=2"), "next", null, null, 0));
            var c = new ResourceCollection<MeshObjectResource>(feed);

            var loaded = new Dictionary<string, ResourceCollection<MeshObjectResource>>
            {
                { "Atom", ResourceCollection<MeshObjectResource>.LoadFromAtom10(Written(c.SaveAsAtom10)) },
                { "Rss", ResourceCollection<MeshObjectResource>.LoadFromRss20(Written(c.SaveAsRss20)) },
                { "Xml", ResourceCollection<MeshObjectResource>.LoadFromPlainOldXml(Written(c.SaveAsPlainOldXml)) },
                { "Json", ResourceCollection<MeshObjectResource>.LoadFromJson(Saved(c.SaveAsJson)) },
            };
            foreach (var back in loaded.Values)
            {
                Assert.Equal("Mesh objects", back.Title);
                Assert.Equal("all of them", back.Description);
                Assert.Equal(new Uri(Base, "Mesh/MeshObjects?$skip=2"), back.NextLink);
                Assert.Equal(new[] { "Alpha", "Beta" }, new[] { back.Items[0].Title, back.Items[1].Title });
                Assert.Equal("LiveMeshFolder", back.Items[1].Type);
                Assert.Equal(new Uri(Base, "Mesh/MeshObjects/Beta"), back.Items[1].SelfLink);
                Assert.Equal("Folder", back.Items[1].Categories[0].Name);
            }
            // These two are asserted for one format each: the Atom copy keeps the feed's id and
            // the JSON copy its self link.
            Assert.Equal("urn:feed", loaded["Atom"].Id);
            Assert.Equal(new Uri(Base, "Mesh/MeshObjects"), loaded["Json"].SelfLink);
        }

        [Fact]
        public void ServiceDocumentComesBackFromEachFormat()
        {
            var workspace = new Workspace("Live", null);
            // "Other" matches no link property; only the four known collections are checked after
            // loading.
            foreach (string name in new[] { "Mesh", "Profiles", "Contacts", "Script", "Other" })
                workspace.Collections.Add(new ResourceCollectionInfo(name, new Uri(Base, name)));
            // The starting document is written by the syndication library's own ServiceDocument
            // and read in through Atom.
            var doc = ServiceDocumentResource.LoadFromAtom10(Written(new ServiceDocument(new[] { workspace }) { BaseUri = Base }.Save));

            var loaded = new[]
            {
                ServiceDocumentResource.LoadFromAtom10(Written(doc.SaveAsAtom10)),
                ServiceDocumentResource.LoadFromPlainOldXml(Written(doc.SaveAsPlainOldXml)),
                ServiceDocumentResource.LoadFromJson(Saved(doc.SaveAsJson)),
                ServiceDocumentResource.LoadFromAtom10(Written(ServiceDocumentResource.LoadFromPlainOldXml(Written(doc.SaveAsPlainOldXml)).SaveAsAtom10)),
            };
            foreach (var back in loaded)
            {
                Assert.Equal(new Uri(Base, "Mesh"), back.MeshLink);
                Assert.Equal(new Uri(Base, "Profiles"), back.ProfilesLink);
                Assert.Equal(new Uri(Base, "Contacts"), back.ContactsLink);
                Assert.Equal(new Uri(Base, "Script"), back.ScriptLink);
            }
        }

        [Fact]
        public void UnknownMarkupAndUserDataSurviveEveryFormat()
        {
            // The entry carries an attribute and an element from the urn:x namespace, which the
            // resource model has no properties for.
            const string atom = "<entry xmlns='http://www.w3.org/2005/Atom' xmlns:x='urn:x' x:flag='on'><id>urn:1</id><title>t</title><updated>2009-01-02T00:00:00Z</updated>" +
                "<x:custom a='1'>kept</x:custom></entry>";
            var r = Resource.LoadFromAtom10<MeshObjectResource>(XmlReader.Create(new StringReader(atom)));
            r.SetUserData(new[] { "one", "two" });

            // Each load starts from the previous format's output, Atom to JSON to plain XML to
            // RSS, so a loss at any step shows in every later copy.
            var json = Resource.LoadFromJson<MeshObjectResource>(Saved(r.SaveAsJson));
            var xml = Resource.LoadFromPlainOldXml<MeshObjectResource>(Saved(json.SaveAsPlainOldXml));
            var rss = Resource.LoadFromRss20<MeshObjectResource>(Saved(xml.SaveAsRss20));
            foreach (MeshObjectResource back in new[] { json, xml, rss })
            {
                Assert.Equal(new[] { "one", "two" }, back.GetUserData<string[]>());
                string written = Encoding.UTF8.GetString(Saved(back.SaveAsAtom10).ToArray());
                // Written back as Atom, the unknown element carries its own namespace declaration.
                Assert.Contains("<x:custom a=\"1\" xmlns:x=\"urn:x\">kept</x:custom>", written);
                Assert.Equal("on", Resource.LoadFromAtom10<MeshObjectResource>(Saved(back.SaveAsAtom10)).AttributeExtensions[new XmlQualifiedName("flag", "urn:x")]);
            }
        }

        [Fact]
        public void JsonConvertersTurnBetweenJsonAndItsXmlForm()
        {
            string jxml = JSonConvertor.ToJXml("{\"a\":[1,\"b\"]}");
            Assert.Equal("{\"a\":[1,\"b\"]}", JXmlConvertor.ToJson(jxml));
            Assert.Equal("[\"x\",\"y\"]", JXmlConvertor.ToJson(JSonConvertor.FromObject(new[] { "x", "y" })));
            Assert.Equal(new[] { "x" }, JSonConvertor.ToObject<string[]>("[\"x\"]"));
            Assert.Equal(new[] { "x" }, JXmlConvertor.ToObject<string[]>(JXmlConvertor.FromObject(new[] { "x" })));
            // Empty input is handled differently: JXmlConvertor.ToJson returns null, while the
            // other calls throw ArgumentNullException for empty or null input.
            Assert.Null(JXmlConvertor.ToJson(""));
            Assert.Throws<ArgumentNullException>(() => JSonConvertor.ToObject<string[]>(""));
            Assert.Throws<ArgumentNullException>(() => JXmlConvertor.ToObject<string[]>(null));
            Assert.Throws<ArgumentNullException>(() => JSonConvertor.ToJXml(null));
        }
    }
}

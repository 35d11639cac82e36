/*
 * Tests the resource description layer: resource types registering their link relations with
 * EntityDescriptions, and descriptions being written as XML and JSON and read back. Registration
 * is checked only after each type's static constructor has been run. The round trip covers
 * collection, document and entry descriptions and compares template, operations, query parameters,
 * relationships and four flags between each saved description and both loaded copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.LiveFX.ResourceModel.Description;
using Microsoft.LiveFX.ResourceModel.Services;
using ResourceDescription = Microsoft.LiveFX.ResourceModel.Description.ResourceDescription;
using Xunit;

namespace Tests.ResourceModel
{
    public class DescriptionTests
    {
        [Fact]
        public void ResourceTypesRegisterTheirLinkRelations()
        {
            // Running each static constructor up front means whatever it registers is in place
            // before the lookups, whichever tests ran earlier.
            foreach (Type type in new[] { typeof(ServiceDocumentResource), typeof(NotificationQueueResource), typeof(NotificationResource), typeof(SubscriptionResource), typeof(MappingResource), typeof(ContactResource) })
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            var subscription = EntityDescriptions.GetDescription(typeof(SubscriptionResource));
            // A subscription's description is named Resource and has one property,
            // NotificationQueueLink, with the relation LiveFX/Notifications.
            Assert.Equal("Resource", subscription.Name);
            Assert.Equal(new[] { "NotificationQueueLink LiveFX/Notifications" }, subscription.Properties.Select(p => p.PropertyName + " " + p.Relation));
            // The order of relations is part of the expectation: mesh, script, profiles, contacts.
            Assert.Equal(new[] { "mesh", "script", "profiles", "contacts" }, EntityDescriptions.GetDescription(typeof(ServiceDocumentResource)).Properties.Select(p => p.Relation));
            Assert.Equal("ContactResource", EntityDescriptions.GetDescription(typeof(ContactResource)).Name);
        }

        [Fact]
        public void DescriptionsAreSavedAsXmlAndJson()
        {
            var rels = new[] { new Relationship("MeshObjects/{id}/DataFeeds", "LiveFX/DataFeeds", "application/atom+xml") };
            var descriptions = new ResourceDescription[]
            {
                new ResourceCollectionDescription("MeshObjects", typeof(MeshObjectResource), rels, false, true, true, true, false, AuthenticationOptions.UserAndDelegatedAuth, ConcurrencyControlOptions.Optimistic),
                new ResourceDocumentDescription("Mesh", typeof(MeshResource), rels, false),
                new ResourceEntryDescription("MeshObjects/{id}", typeof(MeshObjectResource), rels, true, true, AuthenticationOptions.UserAndDelegatedAuth, ConcurrencyControlOptions.Optimistic),
            };
            // Expected operations and schema names by index, matching the collection, document and
            // entry descriptions above.
            var methods = new[] { "OPTIONS POST GET", "OPTIONS GET", "OPTIONS GET PUT DELETE" };
            var schemas = new[] { "MeshObject", "Mesh", "MeshObject" };
            for (int i = 0; i < descriptions.Length; i++)
            {
                ResourceDescription d = descriptions[i];
                var xml = new MemoryStream();
                d.SaveAsPlainOldXml(xml);
                var json = new MemoryStream();
                d.SaveAsJSon(json);
                string text = Encoding.UTF8.GetString(xml.ToArray());
                Assert.Contains("<xs:complexType name=\"" + schemas[i] + "\">", text);
                // The XML form also lists application/json as a media type.
                Assert.Contains("<MediaType>application/json</MediaType>", text);
                // Both streams are rewound so each reader starts at the beginning of what was
                // written.
                xml.Position = json.Position = 0;
                // Each description is read back once from the XML with the library's default
                // serializer and once from the JSON with DataContractJsonSerializer, and both
                // copies must match the original.
                foreach (ResourceDescription back in new[] {
                    (ResourceDescription)ResourceSerializerProvider.GetDefaultSerializer(d.GetType()).ReadObject(xml),
                    (ResourceDescription)new DataContractJsonSerializer(d.GetType()).ReadObject(json) })
                {
                    Assert.Equal(d.Template, back.Template);
                    Assert.Equal(methods[i], string.Join(" ", back.Operations.Select(o => o.OperationName)));
                    Assert.Equal(d.QueryParameters, back.QueryParameters);
                    Assert.Equal("MeshObjects/{id}/DataFeeds", back.Relationships[0].Uri.ToString());
                    Assert.Equal(new[] { d.IsSubscribable, d.IsOfflineEditable, d.SupportsPagination, d.IsExtensible },
                        new[] { back.IsSubscribable, back.IsOfflineEditable, back.SupportsPagination, back.IsExtensible });
                }
            }
        }
    }
}

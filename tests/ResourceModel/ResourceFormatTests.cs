/*
 * Round-trips resource types through Atom, RSS, plain XML and JSON. The check is that the plain
 * XML text of each loaded copy equals that of the original. Fill sets the shared feed fields,
 * links and a category, then puts a sample value in every settable property the type itself
 * declares. Saved writes a resource with one of its Save methods and rewinds the stream for the
 * matching Load method. The theory gets each type from Types and runs the generic RoundTrip
 * through reflection. A second test checks that numeric arrays stored as user data survive the
 * same trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Syndication;
using System.Text;
using Microsoft.LiveFX.ResourceModel;
using Xunit;

namespace Tests.ResourceModel
{
    public class ResourceFormatTests
    {
        static readonly Uri Base = new Uri("http://127.0.0.1:8797/V4.0/Mesh/");

        /// <summary>
        /// Feeds MemberData: each row holds one Type, which becomes one run of the theory.
        /// </summary>
        public static IEnumerable<object[]> Types()
        {
            foreach (Type t in new[] { typeof(ContactResource), typeof(DataEntryResource), typeof(DataFeedResource), typeof(ApplicationResource),
                typeof(ApplicationInstanceResource), typeof(MeshDeviceResource), typeof(NotificationResource), typeof(NotificationQueueResource),
                typeof(SubscriptionResource), typeof(MappingResource), typeof(MemberResource), typeof(ErrorResource), typeof(MeshObjectResource),
                typeof(NewsItemResource), typeof(ProfileResource) })
                yield return new object[] { t };
        }

        /// <summary>A value for each settable property of the type's own, so every format must carry them all.</summary>
        static object Sample(Type type, string name)
        {
            // The property name goes into the string, so two string properties can't be swapped
            // without the comparison noticing.
            if (type == typeof(string)) return "v" + name;
            if (type == typeof(Uri)) return new Uri(Base, name + "/");
            if (type == typeof(bool)) return true;
            // ChangeType boxes 7 as the exact property type, because SetValue won't accept a boxed
            // int for a short or long property.
            if (type == typeof(int) || type == typeof(short) || type == typeof(long)) return Convert.ChangeType(7, type);
            if (type == typeof(DateTime)) return new DateTime(2009, 3, 4, 0, 0, 0, DateTimeKind.Utc);
            // Takes the last entry of Enum.GetValues; an enum with one member gives that member.
            if (type.IsEnum) { Array values = Enum.GetValues(type); return values.GetValue(values.Length - 1); }
            // Null tells Fill to leave the property alone, so types not listed here keep whatever
            // the constructor set.
            return null;
        }

        static T Fill<T>() where T : Resource, new()
        {
            T r = new T { DataContractTitle = "Title of " + typeof(T).Name, Summary = "sum" };
            r.Id = "urn:uuid:" + typeof(T).Name;
            r.SelfLink = new Uri(Base, "Self/");
            r.LastUpdatedTime = new DateTimeOffset(2009, 1, 2, 3, 4, 5, TimeSpan.Zero);
            r.Links.Add(new SyndicationLink(new Uri(Base, "Other/"), "LiveFX/Other", "other", "application/atom+xml", 0));
            r.Categories.Add(new SyndicationCategory("Kind", "http://scheme/", null));
            foreach (var p in typeof(T).GetProperties())
            {
                // Only properties declared on T get values; inherited ones are covered by the
                // assignments above. GetSetMethod(true) also admits non-public setters, and Title
                // is excluded by name.
                object v = p.DeclaringType == typeof(T) && p.GetSetMethod(true) != null && p.Name != "Title" ? Sample(p.PropertyType, p.Name) : null;
                if (v != null) p.SetValue(r, v, null);
            }
            return r;
        }

        static string Pox(Resource r)
        {
            var stream = new MemoryStream();
            r.SaveAsPlainOldXml(stream);
            // The saved bytes are decoded as UTF-8 so two resources can be compared as strings.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        static MemoryStream Saved(Action<Stream> save)
        {
            var stream = new MemoryStream();
            save(stream);
            // The stream is rewound; without this the loader would start reading at the end and
            // see no data.
            stream.Position = 0;
            return stream;
        }

        static void RoundTrip<T>() where T : Resource, new()
        {
            T r = Fill<T>();
            // The expected text comes from the original, so any field a format drops or alters
            // makes its copy differ.
            string expected = Pox(r);
            // Each loader reads its own fresh stream. The key is later prefixed to both sides of
            // the assertion, so a failure shows which format lost data.
            var loaded = new Dictionary<string, T>
            {
                { "Atom", Resource.LoadFromAtom10<T>(Saved(r.SaveAsAtom10)) },
                { "Rss", Resource.LoadFromRss20<T>(Saved(r.SaveAsRss20)) },
                { "Xml", Resource.LoadFromPlainOldXml<T>(Saved(r.SaveAsPlainOldXml)) },
                { "Json", Resource.LoadFromJson<T>(Saved(r.SaveAsJson)) },
            };
            // The plain XML form holds every value, link and category, so it must come out the same.
            foreach (var format in loaded)
                Assert.Equal(format.Key + expected, format.Key + Pox(format.Value));
        }

        static void UserDataBack<T>(T value)
        {
            // A DataEntryResource carries the user data; Fill first gives it ordinary field values
            // as well.
            var r = Fill<DataEntryResource>();
            r.SetUserData(value);
            // Read back at once, before any save, then read again from Atom, plain XML and JSON
            // (RSS is not checked here).
            Assert.Equal(value, r.GetUserData<T>());
            foreach (var back in new[] { Resource.LoadFromAtom10<DataEntryResource>(Saved(r.SaveAsAtom10)),
                Resource.LoadFromPlainOldXml<DataEntryResource>(Saved(r.SaveAsPlainOldXml)), Resource.LoadFromJson<DataEntryResource>(Saved(r.SaveAsJson)) })
                Assert.Equal(value, back.GetUserData<T>());
        }

        /// <summary>Arrays of numbers set as user data come back straight away and from Atom, plain XML and JSON.</summary>
        [Fact]
        public void UserDataArraysComeBackFromEveryFormat()
        {
            // One integer array and one double array, including a negative value and a fraction.
            UserDataBack(new[] { 12, 7, 1999 });
            UserDataBack(new[] { 12.5, 0.1, -1999 });
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void EachResourceTypeComesBackFromEveryFormat(Type type)
        {
            // A Type known only at run time can't be a generic argument directly, so the private
            // static RoundTrip is found with NonPublic | Static, closed over the type and invoked.
            // A failed assertion inside it still fails the theory.
            typeof(ResourceFormatTests).GetMethod(nameof(RoundTrip), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(type).Invoke(null, null);
        }
    }
}

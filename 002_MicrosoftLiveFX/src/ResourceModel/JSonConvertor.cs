/*
 * Serializes objects to the XML form of JSON, reads objects back from JSON text, and turns JSON
 * text into that XML form. The methods share no state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Microsoft.LiveFX.ResourceModel
{
    static class JSonConvertor
    {
        internal static string FromObject<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.OmitXmlDeclaration = true;
            StringBuilder xmlStringBuilder = new StringBuilder();
            // Disposing the writer at the end of this block flushes it, so the builder is complete
            // when it is read below.
            using (XmlWriter twriter = XmlWriter.Create(xmlStringBuilder, settings))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(twriter, obj);
            }

            return xmlStringBuilder.ToString();
        }

        internal static T ToObject<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (XmlReader xmlReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return (T)serializer.ReadObject(xmlReader);
            }
        }

        internal static string ToJXml(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException("json");
            }

            byte[] bytes = Encoding.UTF8.GetBytes(json);
            if (bytes.Length == 0)
            {
                throw new ArgumentException("json is invalid");
            }

            // The reader presents the JSON bytes as XML nodes, and the maximum quotas lift the
            // default size and depth limits.
            using (XmlDictionaryReader jreader = JsonReaderWriterFactory.CreateJsonReader(bytes, XmlDictionaryReaderQuotas.Max))
            {
                // Read moves onto the root element, and ReadOuterXml returns it with all its
                // children as XML text. For {"a":1} that is a root element typed as an object,
                // holding an element a typed as a number.
                jreader.Read();
                return jreader.ReadOuterXml();
            }
        }
    }
}

/*
 * Converts between plain JSON text and the XML form of JSON that DataContractJsonSerializer reads
 * and writes. FromObject serializes an object into that XML form. ToObject reads it back into an
 * object. ToJson turns such XML into JSON text. The methods share no state and can be called in
 * any order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace Microsoft.LiveFX.ResourceModel
{
    static class JXmlConvertor
    {
        internal static string ToJson(string jXml)
        {
            // A null or empty input yields null here, whereas ToObject throws on the same input.
            if (string.IsNullOrEmpty(jXml))
            {
                return null;
            }

            using (StringReader sReader = new StringReader(jXml))
            using (XmlReader xReader = XmlReader.Create(sReader))
            using (MemoryStream mStream = new MemoryStream())
            {
                // The false argument means disposing the writer leaves the memory stream open for
                // reading below.
                using (XmlDictionaryWriter jWriter = JsonReaderWriterFactory.CreateJsonWriter(mStream, Encoding.UTF8, false))
                {
                    jWriter.WriteNode(xReader, true);
                    // Flushing before rewinding matters: bytes still buffered in the writer would
                    // otherwise be missing from the text read back.
                    jWriter.Flush();
                    mStream.Seek(0, SeekOrigin.Begin);
                    using (StreamReader rStream = new StreamReader(mStream, Encoding.UTF8))
                    {
                        return rStream.ReadToEnd();
                    }
                }
            }
        }

        internal static string FromObject<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            // With the declaration omitted, the string holds only the root element of the XML
            // form.
            settings.OmitXmlDeclaration = true;
            StringBuilder xmlStringBuilder = new StringBuilder();
            using (XmlWriter twriter = XmlWriter.Create(xmlStringBuilder, settings))
            {
                serializer.WriteObject(twriter, obj);
                twriter.Flush();
            }

            return xmlStringBuilder.ToString();
        }

        internal static T ToObject<T>(string jXml)
        {
            if (string.IsNullOrEmpty(jXml))
            {
                throw new ArgumentNullException("jXml");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (XmlReader xmlReader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(ToJson(jXml)), XmlDictionaryReaderQuotas.Max))
            {
                // The input must be the XML form that FromObject writes; it is read back as JSON
                // text, since Mono refuses arrays of numbers from a plain XmlReader.
                return (T)serializer.ReadObject(xmlReader);
            }
        }
    }
}

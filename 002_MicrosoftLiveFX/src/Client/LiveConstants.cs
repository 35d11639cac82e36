/*
 * Names the client reads in the markup: the qualified name of the xml:base attribute.
 */
using System.Xml;

namespace Microsoft.LiveFX.Client
{
    internal static class LiveConstants
    {
        internal static class XmlConstants
        {
            internal static readonly XmlQualifiedName XmlBase = new XmlQualifiedName("base", "http://www.w3.org/XML/1998/namespace");
        }
    }
}

/*
 * Names used in the markup: the element that carries an inline expansion of a linked resource or
 * collection inside a link, and the qualified name of the xml:base attribute.
 */
using System.Xml;

namespace Microsoft.LiveFX.ResourceModel
{
    internal static class MeshConstants
    {
        internal static class Properties
        {
            internal static class Expansion
            {
                internal const string Name = "Expansion";
                internal const string Namespace = "http://user.windows.net";
            }
        }
    }

    internal static class WlcConstants
    {
        internal static class XmlConstants
        {
            internal static readonly XmlQualifiedName XmlBase = new XmlQualifiedName("base", "http://www.w3.org/XML/1998/namespace");
        }
    }
}

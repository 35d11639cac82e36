/*
 * Describes, as data contracts, a service query parameter (a name with a semicolon-separated list
 * of possible values) and a relationship from a resource to a target URL template, with a relation
 * type and accepted media types. A Relationship can be turned into a SyndicationLink for an Atom
 * feed or entry. Both serialize their private fields directly and expose them only through
 * read-only accessors or the link conversion.
 */
namespace Microsoft.LiveFX.ResourceModel.Description
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel.Syndication;

    /// <summary>
    /// Query Parameter
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "QueryParameter")]
    internal sealed class QueryParameter
    {
        #region Properties

        /// <summary>
        /// Name of the parameter
        /// </summary>
        [DataMember(Name = "Name", EmitDefaultValue = false, Order = 1)]
        private string name = null;

        /// <summary>
        /// Semi-colon separated list possible values
        /// </summary>
        [DataMember(Name = "PossibleValues", EmitDefaultValue = false, Order = 2)]
        private string values = null;
        #endregion
        #region Constructors

        /// <summary>
        /// Constructs a new Query Parameter
        /// </summary>
        /// <param name="name">Name of the parameter</param>
        /// <param name="values">Serialized values of the parameter</param>
        internal QueryParameter(string name, string values)
        {
            // The values are stored as one string; nothing here splits or checks it.
            this.name = name;
            this.values = values;
        }
        #endregion

        #region Accessors

        /// <summary>
        /// The name of the parameter
        /// </summary>
        internal string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Semi-colon separated list of possible values of the parameter
        /// </summary>
        internal string Values
        {
            get { return this.values; }
        }
        #endregion
    }

    /// <summary>
    /// Represents the description of a relationship between a source and a target resource.
    /// </summary>
    [DataContract(Namespace = "http://user.windows.net", Name = "Relationship")]
    internal sealed class Relationship
    {
        #region Properties

        /// <summary>
        /// Template of the target resource url
        /// </summary>
        [DataMember(Name = "UriTemplate", EmitDefaultValue = false, Order = 1)]
        private string template = null;

        /// <summary>
        /// Relationship Type
        /// </summary>
        [DataMember(Name = "RelationshipType", EmitDefaultValue = false, Order = 1)]
        private string relType = null;

        /// <summary>
        /// List of media types that can be used to accept a response from the service for this resource.
        /// </summary>
        [DataMember(Name = "MediaTypes", EmitDefaultValue = false, Order = 1)]
        private List<string> mediaTypes = new List<string>();
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a Relationship object
        /// </summary>
        /// <param name="template">Template for the target uri</param>
        /// <param name="relType">Relationship Type</param>
        internal Relationship(string template, string relType)
            : this(template, relType, null)
        {
        }

        /// <summary>
        /// Constructs a Relationship object
        /// </summary>
        /// <param name="template">Template for the target uri</param>
        /// <param name="relType">Relationship Type</param>
        /// <param name="mTypes">MediaTypes for requests and responses</param>
        internal Relationship(string template, string relType, params string[] mTypes)
        {
            // The three default media types are always added first, so for a constructed object
            // mediaTypes[0] is always application/json, and any extra types follow them.
            this.template = template;
            this.relType = relType;
            this.mediaTypes.Add("application/json");
            this.mediaTypes.Add("text/xml");
            this.mediaTypes.Add("binary/xml");

            // The two-argument constructor passes null for the params array, and this check allows
            // that.
            if (mTypes != null && mTypes.Length > 0)
            {
                this.mediaTypes.AddRange(mTypes);
            }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns a syndication link
        /// </summary>
        /// <returns>a syndication link</returns>
        internal System.ServiceModel.Syndication.SyndicationLink ToSyndicationLink()
        {
            // The template is parsed as a relative URI, so an absolute or malformed template
            // throws here; the link's media type is the first entry in the list, with no title and
            // a length of 0.
            return new SyndicationLink(
                new Uri(this.template, UriKind.Relative),
                this.relType,
                null,
                this.mediaTypes[0],
                0);
        }
        #endregion
    }
}

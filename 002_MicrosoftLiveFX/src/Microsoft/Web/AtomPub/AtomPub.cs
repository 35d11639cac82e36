/*
 * The Atom Publishing Protocol documents, on the framework's System.ServiceModel.Syndication
 * classes: a service document that reads itself from and writes itself to Atom, whose workspaces
 * hold collections that give their address as Uri, the category document, and a formatter for each.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;

namespace Microsoft.Web.AtomPub
{
    public class ServiceDocument : System.ServiceModel.Syndication.ServiceDocument
    {
        /// <summary>
        /// The workspaces, as the Workspace this document reads; they are added through the base class.
        /// </summary>
        public new ReadOnlyCollection<Workspace> Workspaces
        {
            get { return base.Workspaces.Cast<Workspace>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Reads an Atom service document into this one.
        /// </summary>
        public void ReadFrom(XmlReader reader)
        {
            ServiceDocument read = Load<ServiceDocument>(reader);
            this.BaseUri = read.BaseUri;
            this.Language = read.Language;
            foreach (Workspace workspace in read.Workspaces)
            {
                base.Workspaces.Add(workspace);
            }

            foreach (SyndicationElementExtension extension in read.ElementExtensions)
            {
                this.ElementExtensions.Add(extension);
            }

            foreach (var attribute in read.AttributeExtensions)
            {
                this.AttributeExtensions.Add(attribute.Key, attribute.Value);
            }
        }

        public void WriteTo(XmlWriter writer)
        {
            this.Save(writer);
        }

        protected override System.ServiceModel.Syndication.Workspace CreateWorkspace()
        {
            return new Workspace();
        }
    }

    public class Workspace : System.ServiceModel.Syndication.Workspace
    {
        protected override ResourceCollectionInfo CreateResourceCollection()
        {
            return new ResourceCollection();
        }
    }

    public class ResourceCollection : ResourceCollectionInfo
    {
        public Uri Uri
        {
            get { return this.Link; }
        }
    }

    public class ServiceDocumentFormatter : AtomPub10ServiceDocumentFormatter
    {
        public ServiceDocumentFormatter(Type documentTypeToCreate)
            : base(documentTypeToCreate)
        {
        }

        public System.ServiceModel.Syndication.ServiceDocument ServiceDocument
        {
            get { return this.Document; }
        }
    }

    public class CategoryDocument : InlineCategoriesDocument
    {
    }

    public class CategoryDocumentFormatter : AtomPub10CategoriesDocumentFormatter
    {
        public CategoryDocumentFormatter(Type documentTypeToCreate)
            : base(documentTypeToCreate, typeof(ReferencedCategoriesDocument))
        {
        }

        public CategoriesDocument CategoryDocument
        {
            get { return this.Document; }
        }
    }
}

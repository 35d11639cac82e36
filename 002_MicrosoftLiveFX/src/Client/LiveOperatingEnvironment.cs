/*
 * The client's entry point. Connect keeps the token, its type and the access options, reads the
 * AtomPub service document at the given address and opens the collections it names (Contacts and
 * Profiles), and the mesh it links, whose document is read when its MeshObjects are first asked
 * for. Every request of the client files takes its context from CreateSyndicationOperationContext,
 * which carries the token and the environment's cookies. The notification manager is made on first
 * use, with the service address as its base.
 */
namespace Microsoft.LiveFX.Client {
using System;
using System.Net;
using Microsoft.LiveFX.Client.Notification;
using Microsoft.LiveFX.ResourceModel;
using Microsoft.Web.Clients;

/// <summary>
/// A connection to the service and the user's collections in it.
/// </summary>
public sealed class LiveOperatingEnvironment {
    private Uri scope;
    private NotificationManager notificationManager;

    public string AuthToken { get; private set; }

    public AuthenticationTokenType TokenType { get; private set; }

    public CookieContainer Cookies { get; private set; }

    public LiveItemAccessOptions LiveItemAccessOptions { get; private set; }

    public Mesh Mesh { get; private set; }

    /// <summary>
    /// The collection titled "Contacts" in the service document.
    /// </summary>
    public LiveItemCollection<Contact, ContactResource> Contacts { get; private set; }

    /// <summary>
    /// The collection titled "Profiles" in the service document.
    /// </summary>
    public ProfileCollection Profiles { get; private set; }

    internal NotificationManager NotificationManager {
        get { return this.notificationManager ?? (this.notificationManager = new NotificationManager(this.scope, this.AuthToken, this.TokenType, this.Cookies, null)); }
    }

    /// <summary>
    /// Reads the service document at scope with the given token; a failed read throws.
    /// </summary>
    public void Connect(string authToken, AuthenticationTokenType tokenType, Uri scope, LiveItemAccessOptions options) {
        if (this.scope != null) {
            throw new InvalidOperationException(StringMessages.LiveEnvironmentIsOpen);
        }

        this.AuthToken = authToken;
        this.TokenType = tokenType;
        this.Cookies = new CookieContainer();
        this.LiveItemAccessOptions = options;
        SyndicationOperationContext context = this.CreateSyndicationOperationContext(false);
        var document = AtomPubClient.ReadServiceDocument(scope, context);
        if (!context.WasOperationSuccessful) {
            throw ExceptionUtility.FormatException(context);
        }

        ServiceDocumentResource service = new ServiceDocumentResource(document);
        this.Mesh = new Mesh(this, service.MeshLink);
        this.Contacts = new LiveItemCollection<Contact, ContactResource>(service.ContactsLink, this);
        this.Profiles = new ProfileCollection(new LiveItemCollection<Profile, ProfileResource>(service.ProfilesLink, this));
        this.scope = scope;
    }

    /// <summary>
    /// A query over the collection at url, to be narrowed with LINQ operators.
    /// </summary>
    public LiveQuery<TLiveItem, TResource> CreateQuery<TLiveItem, TResource>(Uri url)
        where TLiveItem : LiveItem, new()
        where TResource : Resource, new() {
        return new LiveQuery<TLiveItem, TResource>(url, this);
    }

    internal SyndicationOperationContext CreateSyndicationOperationContext(bool throwOnError) {
        return this.CreateSyndicationOperationContext(null, null, throwOnError);
    }

    internal SyndicationOperationContext CreateSyndicationOperationContext(Type typeToDeserialize, bool throwOnError) {
        return this.CreateSyndicationOperationContext(typeToDeserialize, null, throwOnError);
    }

    internal SyndicationOperationContext CreateSyndicationOperationContext(Type typeToDeserialize, string acceptType, bool throwOnError) {
        return this.CreateSyndicationOperationContext(null, typeToDeserialize, acceptType, throwOnError);
    }

    /// <summary>
    /// The token travels in the AppDelegationToken header, as ResourceQuery sends it.
    /// </summary>
    internal SyndicationOperationContext CreateSyndicationOperationContext(string requestContentType, Type typeToDeserialize, string acceptType, bool throwOnError) {
        SyndicationOperationContext context = new SyndicationOperationContext(requestContentType, typeToDeserialize, acceptType == null ? new string[0] : new string[] { acceptType });
        context.ThrowOnError = throwOnError;
        context.RequestCookies = this.Cookies;
        if (!string.IsNullOrEmpty(this.AuthToken)) {
            context.RequestHeaders["AppDelegationToken"] = this.AuthToken;
        }

        return context;
    }
}

/// <summary>
/// The user's mesh: its mesh objects, and the access options its collections follow.
/// </summary>
public sealed class Mesh {
    private readonly LiveOperatingEnvironment liveOperatingEnvironment;
    private readonly Uri meshLink;
    private LiveItemCollection<MeshObject, MeshObjectResource> meshObjects;

    internal Mesh(LiveOperatingEnvironment liveOperatingEnvironment, Uri meshLink) {
        this.liveOperatingEnvironment = liveOperatingEnvironment;
        this.meshLink = meshLink;
    }

    public LiveItemAccessOptions LiveItemAccessOptions {
        get { return this.liveOperatingEnvironment.LiveItemAccessOptions; }
    }

    /// <summary>
    /// The collection titled "MeshObjects" in the mesh document, which is read on first use; a
    /// failed read throws.
    /// </summary>
    public LiveItemCollection<MeshObject, MeshObjectResource> MeshObjects {
        get {
            if (this.meshObjects == null) {
                SyndicationOperationContext context = this.liveOperatingEnvironment.CreateSyndicationOperationContext(false);
                var document = AtomPubClient.ReadServiceDocument(this.meshLink, context);
                if (!context.WasOperationSuccessful) {
                    throw ExceptionUtility.FormatException(context);
                }

                this.meshObjects = new LiveItemCollection<MeshObject, MeshObjectResource>(new MeshResource(document).MeshObjectsLink, this.liveOperatingEnvironment);
            }

            return this.meshObjects;
        }
    }
}

/// <summary>
/// How items and collections are reached; with AutoLoadRelationships a collection loads itself on
/// first use and subscriptions are made synchronously.
/// </summary>
public sealed class LiveItemAccessOptions {
    public LiveItemAccessOptions(bool autoLoadRelationships) {
        this.AutoLoadRelationships = autoLoadRelationships;
    }

    public bool AutoLoadRelationships { get; private set; }
}
}

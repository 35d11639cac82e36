/*
 * The values a resource description lists: how a resource authenticates and controls concurrent
 * changes, the media types of an operation (written by their MIME names), and its status codes
 * and headers, numbered as System.Net's HttpStatusCode, HttpRequestHeader and HttpResponseHeader
 * so they convert to them. The service's own request headers are numbered after those.
 */
namespace Microsoft.LiveFX.ResourceModel.Description
{
    using System.Net;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://user.windows.net")]
    internal enum AuthenticationOptions
    {
        [EnumMember(Value = "UserAndDelegatedAuth")]
        UserAndDelegatedAuth
    }

    public enum ConcurrencyControlOptions
    {
        None,
        Optimistic
    }

    [DataContract(Namespace = "http://user.windows.net")]
    internal enum MediaType
    {
        [EnumMember(Value = "application/json")]
        JSon,
        [EnumMember(Value = "text/xml")]
        PlainOldXml,
        [EnumMember(Value = "binary/xml")]
        BinaryXml,
        [EnumMember(Value = "application/rss+xml")]
        RSS,
        [EnumMember(Value = "application/atom+xml")]
        Atom,
        [EnumMember(Value = "application/atom+xml;type=entry")]
        AtomEntry,
        [EnumMember(Value = "application/atom+xml;type=feed")]
        AtomFeed,
        [EnumMember(Value = "application/atomsvc+xml")]
        ServiceDocument
    }

    internal enum StatusCodes
    {
        OK = HttpStatusCode.OK,
        Created = HttpStatusCode.Created,
        PreconditionFailed = HttpStatusCode.PreconditionFailed,
        InternalServerError = HttpStatusCode.InternalServerError
    }

    internal enum RequestHeader
    {
        ContentLength = HttpRequestHeader.ContentLength,
        ContentType = HttpRequestHeader.ContentType,
        Accept = HttpRequestHeader.Accept,
        Authorization = HttpRequestHeader.Authorization,
        Cookie = HttpRequestHeader.Cookie,
        IfMatch = HttpRequestHeader.IfMatch,
        IfModifiedSince = HttpRequestHeader.IfModifiedSince,
        Slug = HttpRequestHeader.UserAgent + 1,
        ParentId,
        SyncBy,
        SyncId
    }

    internal enum ResponseHeader
    {
        ContentLength = HttpResponseHeader.ContentLength,
        ContentType = HttpResponseHeader.ContentType,
        ContentLocation = HttpResponseHeader.ContentLocation,
        ETag = HttpResponseHeader.ETag,
        Location = HttpResponseHeader.Location,
        SetCookie = HttpResponseHeader.SetCookie
    }
}

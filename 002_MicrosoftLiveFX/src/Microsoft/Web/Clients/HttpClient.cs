/*
 * Sends one HTTP request described by a SyndicationOperationContext and hands back the response
 * body. The context puts its settings on the request, records the response (status, headers,
 * cookies) and, for an error status, keeps the error body in ErrorResponseStream and the exception
 * in Exception; it is rethrown only when ThrowOnError is set. Bodies are read fully into memory, so
 * the returned stream stays readable after the connection is gone. The Async forms run the same
 * call on the thread pool and pass the result and the context to the callback.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Microsoft.Web.Clients
{
    public delegate void SyndicationResourceCallback<T>(T resource, SyndicationOperationContext context);

    public delegate void HttpClientCallback(Stream responseBody, SyndicationOperationContext context);

    public delegate void HttpClientRequestStreamWriter(Stream requestStream);

    /// <summary>
    /// Writes a request body and calls completed (with null, or the failure) when done.
    /// </summary>
    public delegate void HttpClientRequestStreamAsyncWriter(Stream requestStream, Action<Exception> completed);

    public static class HttpClient
    {
        public static Stream Post(Uri url, HttpClientRequestStreamWriter writer, SyndicationOperationContext context)
        {
            return Send(url, "POST", stream => writer(stream), context);
        }

        public static void PostAsync(Uri url, HttpClientRequestStreamAsyncWriter writer, SyndicationOperationContext context, HttpClientCallback callback)
        {
            Async(
                () => Send(url, "POST", stream =>
                {
                    Exception error = null;
                    writer(stream, e => error = e);
                    if (error != null)
                    {
                        throw error;
                    }
                }, context),
                context,
                (body, c) => callback(body, c));
        }

        public static void GetAsync(Uri url, SyndicationOperationContext context, HttpClientCallback callback)
        {
            Async(() => Send(url, "GET", null, context), context, (body, c) => callback(body, c));
        }

        public static void DeleteAsync(Uri url, SyndicationOperationContext context, HttpClientCallback callback)
        {
            Async(() => Send(url, "DELETE", null, context), context, (body, c) => callback(body, c));
        }

        public static void HeadAsync(Uri url, SyndicationOperationContext context, HttpClientCallback callback)
        {
            Async(() => Send(url, "HEAD", null, context), context, (body, c) => callback(body, c));
        }

        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>
        /// Copies at once and then reports completion, so the source may be closed on return.
        /// </summary>
        public static void CopyStreamAsync(Stream source, Stream destination, Action<Exception> completed)
        {
            Exception error = null;
            try
            {
                source.CopyTo(destination);
            }
            catch (Exception e)
            {
                error = e;
            }

            completed(error);
        }

        /// <summary>
        /// Sends the request, writing its body with writeBody when given; returns the response body,
        /// or null when the request failed and ThrowOnError is off.
        /// </summary>
        internal static Stream Send(Uri url, string method, Action<Stream> writeBody, SyndicationOperationContext context)
        {
            try
            {
                HttpWebRequest request = context.CreateWebRequest(url);
                context.SetRequest(request, method);
                if (writeBody != null)
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        writeBody(requestStream);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return Read(response, context);
                }
            }
            catch (WebException e)
            {
                if (e.Response is HttpWebResponse)
                {
                    using (HttpWebResponse response = (HttpWebResponse)e.Response)
                    {
                        context.ErrorResponseStream = Read(response, context);
                    }
                }

                context.SetException(e);
                if (context.ThrowOnError)
                {
                    throw;
                }

                return null;
            }
        }

        internal static void Async<T>(Func<T> operation, SyndicationOperationContext context, SyndicationResourceCallback<T> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                T result = default(T);
                try
                {
                    result = operation();
                }
                catch (Exception e)
                {
                    context.SetException(e);
                }

                callback(result, context);
            });
        }

        private static Stream Read(HttpWebResponse response, SyndicationOperationContext context)
        {
            context.SetResponse(response);
            MemoryStream body = new MemoryStream();
            using (Stream responseStream = response.GetResponseStream())
            {
                responseStream.CopyTo(body);
            }

            body.Position = 0;
            return new DelegatingStream(body);
        }
    }

    /// <summary>
    /// Helpers for the client: copying streams and fetching media kept at an outside address
    /// (failures throw, or reach the callback as the exception).
    /// </summary>
    internal static class HttpHelpers
    {
        internal static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        internal static Stream GetMedia(Uri url)
        {
            SyndicationOperationContext context = new SyndicationOperationContext();
            context.ThrowOnError = true;
            return HttpClient.Send(url, "GET", null, context);
        }

        internal static void GetMediaAsync(Uri url, Action<Stream, Exception> callback)
        {
            SyndicationOperationContext context = new SyndicationOperationContext();
            context.ThrowOnError = true;
            HttpClient.Async(() => HttpClient.Send(url, "GET", null, context), context, (body, c) => callback(body, c.Exception));
        }
    }
}

/*
 * Receives every request, response and failure of a SyndicationOperationContext that has a logger.
 */
using System;
using System.Net;

namespace Microsoft.Web.Clients
{
    internal interface IHttpRequestLogger
    {
        void LogRequest(HttpWebRequest request);

        void LogResponse(HttpWebRequest request, HttpWebResponse response);

        void LogException(HttpWebRequest request, Exception exception);
    }
}

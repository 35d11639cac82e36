/*
 * Obtains a sign-in ticket from the service: the user name, password and application id are
 * posted as a form to auth/ticket under the service endpoint. A successful answer's body is the
 * ticket. Otherwise there is no ticket and the error text is the answer's body, or the transport
 * error's message when no answer came.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Microsoft.LiveFX.ResourceModel
{
    internal static class WindowsLiveIdentity
    {
        internal static string GetTicket(Uri serviceEndpoint, NetworkCredential credential, string appid, out string error)
        {
            error = null;
            using (WebClient client = new WebClient())
            {
                try
                {
                    return Encoding.UTF8.GetString(client.UploadValues(new Uri(serviceEndpoint, "auth/ticket"), Form(credential, appid)));
                }
                catch (WebException e)
                {
                    error = ErrorText(e);
                    return null;
                }
            }
        }

        internal static void GetTicketAsync(Uri serviceEndpoint, NetworkCredential credential, string appid, Action<string, string> callback)
        {
            WebClient client = new WebClient();
            client.UploadValuesCompleted += delegate(object sender, UploadValuesCompletedEventArgs e)
            {
                client.Dispose();
                if (e.Error == null)
                {
                    callback(Encoding.UTF8.GetString(e.Result), null);
                }
                else
                {
                    callback(null, ErrorText(e.Error));
                }
            };
            client.UploadValuesAsync(new Uri(serviceEndpoint, "auth/ticket"), Form(credential, appid));
        }

        private static NameValueCollection Form(NetworkCredential credential, string appid)
        {
            NameValueCollection form = new NameValueCollection();
            form["user"] = credential.UserName;
            form["password"] = credential.Password;
            form["appid"] = appid;
            return form;
        }

        private static string ErrorText(Exception e)
        {
            WebException webException = e as WebException;
            if (webException == null || webException.Response == null)
            {
                return e.Message;
            }

            using (StreamReader reader = new StreamReader(webException.Response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

/*
 * Adds extension methods on NetworkCredential that obtain a sign-in ticket, either synchronously
 * or through a callback. Both paths check that a user name and password are present, resolve the
 * endpoint through GetDefaultEndpointUrl so the credential's Domain can redirect the request,
 * require an application id, and then call GetTicket or GetTicketAsync. The short overloads pass a
 * new random GUID string as the application id, and the synchronous one asks for errors to be
 * thrown.
 */
using System;
using System.Net;

namespace Microsoft.LiveFX.ResourceModel
{
    public static class WindowsLiveIdentityExtension
    {
        public static string GetWindowsLiveAuthenticationToken(this NetworkCredential credential)
        {
            return GetWindowsLiveAuthenticationToken(credential, Guid.NewGuid().ToString(), true);
        }

        public static string GetWindowsLiveAuthenticationToken(this NetworkCredential credential, string appid, bool throwOnError)
        {
            // The receiver is not null-checked, so a null credential throws NullReferenceException
            // on this line.
            if (string.IsNullOrEmpty(credential.UserName))
            {
                throw new ArgumentException("UserName cannot be empty.", "credential");
            }

            if (string.IsNullOrEmpty(credential.Password))
            {
                throw new ArgumentException("Password cannot be empty.", "credential");
            }

            Uri serviceEndpoint = ResourceModelUtilities.GetDefaultEndpointUrl(credential);
            if (serviceEndpoint == null)
            {
                throw new ArgumentException("Domain property needs to be point to valid service Url.", "credential");
            }

            // appid is checked only after the endpoint lookup, so a missing appid still causes the
            // configuration to be read first.
            if (string.IsNullOrEmpty(appid))
            {
                throw new ArgumentNullException("appid");
            }

            string serviceError = null;
            string returnValue = WindowsLiveIdentity.GetTicket(serviceEndpoint, credential, appid, out serviceError);
            // Throws only when no ticket came back and the service supplied error text. With
            // throwOnError false, the null or empty ticket is returned and the error text is
            // dropped.
            if (string.IsNullOrEmpty(returnValue) && !string.IsNullOrEmpty(serviceError))
            {
                if (throwOnError)
                {
                    throw new ApplicationException(serviceError);
                }
            }

            return returnValue;
        }

        public static void GetWindowsLiveAuthenticationTokenAsync(this NetworkCredential credential, Action<string, Exception> callback)
        {
            GetWindowsLiveAuthenticationTokenAsync(credential, Guid.NewGuid().ToString(), callback);
        }

        public static void GetWindowsLiveAuthenticationTokenAsync(this NetworkCredential credential, string appid, Action<string, Exception> callback)
        {
            if (string.IsNullOrEmpty(credential.UserName))
            {
                throw new ArgumentException("UserName cannot be empty.", "credential");
            }

            if (string.IsNullOrEmpty(credential.Password))
            {
                throw new ArgumentException("Password cannot be empty.", "credential");
            }

            Uri serviceEndpoint = ResourceModelUtilities.GetDefaultEndpointUrl(credential);
            if (serviceEndpoint == null)
            {
                throw new ArgumentException("Domain property needs to be point to valid service Url.", "credential");
            }

            if (string.IsNullOrEmpty(appid))
            {
                throw new ArgumentNullException("appid");
            }

            // Argument errors throw on the calling thread. A service failure instead reaches
            // callback as an ApplicationException wrapping the error text, and the ticket is
            // passed on as received.
            WindowsLiveIdentity.GetTicketAsync(serviceEndpoint, credential, appid, delegate(string ticket, string error)
            {
                Exception excp = null;
                if (string.IsNullOrEmpty(ticket) && !string.IsNullOrEmpty(error))
                {
                    excp = new ApplicationException(error);
                }
                callback(ticket, excp);
            });
        }
    }
}

/*
 * Resolves the service address in order of precedence: an absolute URI in the credential's Domain,
 * then the named app setting, then the given default. A value that is not an absolute URI falls
 * through to the next step.
 */
using System;
using System.Net;
using System.Configuration;
using System.Collections.Specialized;

namespace Microsoft.LiveFX.ResourceModel
{
    internal static class ResourceModelUtilities
    {
        internal static Uri GetDefaultEndpointUrl(NetworkCredential credential)
        {
            return GetDefaultEndpointUrl(credential, "ServiceUrl", "https://user-ctp.windows.net/");
        }

        internal static Uri GetDefaultEndpointUrl(NetworkCredential credential, string keyName, string defaultUri)
        {
            Uri serviceUrl = null;

            // For example, a Domain of "corp" fails the absolute parse, serviceUrl is reset to
            // null, and the configuration is tried next.
            if (credential != null && !string.IsNullOrEmpty(credential.Domain) && !Uri.TryCreate(credential.Domain, UriKind.Absolute, out serviceUrl))
            {
                serviceUrl = null;
            }

            if (serviceUrl == null)
            {
                NameValueCollection settings = ConfigurationManager.AppSettings;

                if (settings != null)
                {
                    string configUrl = settings[keyName];
                    if (!string.IsNullOrEmpty(configUrl) && !Uri.TryCreate(configUrl, UriKind.Absolute, out serviceUrl))
                    {
                        serviceUrl = null;
                    }
                }
            }

            if (serviceUrl == null)
            {
                // The default is not validated, so a malformed default throws UriFormatException
                // here; otherwise the result is never null.
                serviceUrl = new Uri(defaultUri);
            }

            return serviceUrl;
        }
    }
}

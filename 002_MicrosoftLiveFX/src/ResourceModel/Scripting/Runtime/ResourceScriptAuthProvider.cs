/*
 * Supplies credentials to script requests through IServiceProvider, holding either a token with
 * its type or a cookie container, depending on which constructor was used.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;

    using System.Net;

    internal sealed class ResourceScriptAuthProvider : IServiceProvider
    {
        private string authToken;
        private AuthenticationTokenType tokenType;
        private CookieContainer cookies;

        /// <summary>
        /// The token form leaves Cookies null.
        /// </summary>
        internal ResourceScriptAuthProvider(string authToken, AuthenticationTokenType tokenType)
        {
            this.authToken = authToken;
            this.tokenType = tokenType;
        }

        /// <summary>
        /// The cookie form leaves AuthToken null and TokenType at its default value.
        /// </summary>
        internal ResourceScriptAuthProvider(CookieContainer cookies)
        {
            this.cookies = cookies;
        }

        internal string AuthToken
        {
            get
            {
                return this.authToken;
            }
        }

        internal AuthenticationTokenType TokenType
        {
            get
            {
                return this.tokenType;
            }
        }

        internal CookieContainer Cookies
        {
            get
            {
                return this.cookies;
            }
        }

        /// <summary>
        /// Answers only a request for this exact type, returning itself, so consumers find the
        /// credentials by asking a service chain for ResourceScriptAuthProvider; any other type
        /// yields null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(ResourceScriptAuthProvider))
            {
                return this;
            }

            return null;
        }
    }
}

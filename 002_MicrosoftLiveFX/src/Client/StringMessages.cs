/*
 * Gathers fixed exception and error texts in one place as read-only properties. One method builds
 * the authentication failure text with the invariant culture. The query classes use
 * QueryNotExecuted to guard results read before a query has run.
 */
using System;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// Class that holds the exception/assert strings
    /// </summary>
    internal static class StringMessages
    {
        /// <summary>
        /// Gets the default reason for live operation, when one is not supplied by the service.
        /// </summary>
        internal static string LiveOperationExceptionDefaultReason
        {
            get 
            { 
                // The fallback when the service supplies no reason; it points the reader to the
                // inner exception for transport details.
                return "Live operation failed, please review the innerException for transport level exception details"; 
            }
        }
        
        /// <summary>
        /// Get string to use for Query when we attempt to us query before execution
        /// </summary>
        internal static string QueryNotExecuted
        {
            // Message for the query result properties that are read before the resource query has
            // executed.
            get { return "This operation is not valid before execution of the query"; }
        }

        /// <summary>
        /// Get string for failed query translation
        /// </summary>
        internal static string QueryTranslationFailed
        {
            // Text reported when a query could not be translated.
            get { return "Query translation failed"; }
        }

        /// <summary>
        /// Get string for failed connection to local host
        /// </summary>
        internal static string LocalConnectionNotFound
        {
            get { return "Cannot connect to local service. Ensure that the Moe service is running in the machine"; }
        }

        /// <summary>
        /// Get string for authentication request failed
        /// </summary>
        internal static string AuthenticationRequestFailed
        {
            get { return "Authentication request failed"; }
        }

        /// <summary>
        /// Get string for authentication request failed
        /// </summary>
        /// <param name="error">error indicating the nature of failed authentication</param>
        internal static string AuthenticationRequestFailedWithReason(string error)
        {
            // The invariant culture keeps the message the same in every locale. The reason is
            // placed between single quotes, so a reason X reads: Authentication request failed
            // with reason 'X'.
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "Authentication request failed with reason '{0}'",
                error);
        }

        /// <summary>
        /// Get string for operation safety failed
        /// </summary>
        internal static string OutstandingAsyncOperationInProgress
        {
            // Text stating that concurrent asynchronous operations are not supported.
            get { return "There is an async operation currently in progress. Concurrent Operations are not supported"; }
        }

        /// <summary>
        /// Exception to be thrown when the live environment in not open/connected.
        /// </summary>
        internal static string LiveEnvironmentNotOpen
        {
            get
            {
                // Names Connect and ConnectLocal as the calls that must come first.
                return "LiveOperatingEnvironment instance is not connected. Ensure that 'Connect'  or 'ConnectLocal' is called before using the LiveOperatingEvironment instance";
            }
        }

        /// <summary>
        /// Exception to be thrown when the live environment instance has already been connected/opened.
        /// </summary>
        internal static string LiveEnvironmentIsOpen
        {
            get
            {
                // The opposite case: the instance is already connected.
                return "LiveOperatingEnvironment instance is already connected.";
            }
        }
    }
}

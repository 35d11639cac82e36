/*
 * Event arguments for the asynchronous pre-authenticated URL request. They carry the resulting URI
 * alongside the base class's error and user state, and they always report the operation as not
 * cancelled.
 */
namespace Microsoft.LiveFX.Client
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Event argument for GetPreAuthUrlAsync for LiveOperatingEnvironment class.
    /// Subscribers of GetPreAuthUrlCompleted can inspect this object to get the result of the operation and 
    /// additional information.
    /// </summary>
    public sealed class PreAuthUrlEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Constructor for this event carrying the preauth url.
        /// </summary>
        /// <param name="uri"> the resulting uri from the asynchronous call</param>
        /// <param name="error"> exception that occured in the async operation. Null if success</param>
        /// <param name="userState"> user state that was passed to the asynchronous call.</param>
        public PreAuthUrlEventArgs(Uri uri, Exception error, object userState) 
            : base(error, /* cancelled */ false, userState)
        {
            // Holds whatever URI the caller passed, which may be null when an error is supplied.
            this.PreAuthUri = uri;
        }

        /// <summary>
        /// The pre-authenticated url that is obtained from the foundation service.
        /// </summary>
        public Uri PreAuthUri { get; set; }
    }
}

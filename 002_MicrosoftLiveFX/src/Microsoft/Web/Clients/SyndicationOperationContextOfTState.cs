/*
 * Carries a caller's own state of type TState through one syndication request, handing it to the
 * non-generic base with a request content type and an optional type to read the response into. The
 * two shorter constructors fix the content type at "application/atom+xml", and the one-argument
 * form also passes null for the response type. The UserState property gives back the stored state
 * typed as TState.
 */
using System;
namespace Microsoft.Web.Clients
{
    /// <summary>
    /// Sealed, so no further subclass can hide UserState again.
    /// </summary>
    public sealed class SyndicationOperationContext<TState> : SyndicationOperationContext    
    {
        /// <summary>
        /// Create a new instance of SyndicationOperationContext
        /// </summary>
        /// <param name="userState">User state associated with this operation context</param>
        public SyndicationOperationContext(TState userState) : base(userState, "application/atom+xml", null)
        {
        }

        /// <summary>
        /// Create a new instance of SyndicationOperationContext
        /// </summary>
        /// <param name="userState">User state associated with this operation context</param>
        /// <param name="typeToDeserialize"> Type of the object to deserialize the response into.</param>
        public SyndicationOperationContext(TState userState, Type typeToDeserialize ) : base(userState, "application/atom+xml", typeToDeserialize)
        {
        }

        /// <summary>
        /// Create a new instance of SyndicationOperationContext
        /// </summary>
        /// <param name="userState">User state associated with this operation context</param>
        /// <param name="requestContentType">Content-Type for the request </param>
        /// <param name="typeToDeserialize"> Type of the object to deserialize the response into.</param>
        public SyndicationOperationContext(TState userState, string requestContentType, Type typeToDeserialize)
            : base(userState, requestContentType, typeToDeserialize )
        {            
        }

        /// <summary>
        /// UserState associated with this context
        /// </summary>
        public new TState UserState
        {
            // Every constructor here passes a TState to the base, so this cast returns the state
            // given at construction. Because the property is declared with new rather than
            // override, code holding a base-typed reference reads the base member instead.
            get { return (TState) base.userState; }
        }
    }
}

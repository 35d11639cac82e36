/*
 * Bundles what a translation yields: the query expression, the projection lambda and the request
 * address. All three are plain settable properties with no checks, so each stays null until a
 * caller sets it.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Use this class as a place to dump results from Translate
    /// </summary>
    internal class TranslateResult
    {
        /// <summary>
        /// Expression
        /// </summary>
        internal Expression Expression
        {
            get;
            set;
        }
        /// <summary>
        /// Projection Expression
        /// </summary>
        internal LambdaExpression Projector
        {
            get;
            set;
        }

        internal Uri Uri
        {
            get;
            set;
        }
    }
}

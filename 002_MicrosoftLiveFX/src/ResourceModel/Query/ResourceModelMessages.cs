/*
 * Exception texts of the resource query: reading results before the query ran, a query that could
 * not be translated or executed, and a service address that carries its own query string.
 */
using System.Globalization;

namespace Microsoft.LiveFX.ResourceModel
{
    internal static class ResourceModelMessages
    {
        internal static string QueryNotExecuted
        {
            get { return "This operation is not valid before execution of the query"; }
        }

        internal static string QueryTranslationFailed
        {
            get { return "Query translation failed"; }
        }

        internal static string QueryNotAllowed(System.Uri serviceUrl, string query)
        {
            return string.Format(CultureInfo.InvariantCulture, "The address '{0}' may not carry the query '{1}'", serviceUrl, query);
        }

        internal static string QueryExecutionFailed(string statusCode, string statusDescription)
        {
            return string.Format(CultureInfo.InvariantCulture, "Query execution failed with status '{0}': {1}", statusCode, statusDescription);
        }
    }
}

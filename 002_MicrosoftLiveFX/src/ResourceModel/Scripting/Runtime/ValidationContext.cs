/*
 * Collects statements by name during validation so a name can later be resolved to its statement;
 * the table is a mutable dictionary whose keys use the default ordinal, case-sensitive string
 * comparison.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System.Collections.Generic;

    using System.ServiceModel.Syndication;

    /// <summary>
    /// Represents the validation context passed to the static initialization
    /// function of a typespace type, e.g. SyndicationItemType::Initialize.
    /// </summary>
    internal sealed class ValidationContext
    {
        private readonly Dictionary<string, Statement> statementNames;

        internal ValidationContext()
        {
            this.statementNames = new Dictionary<string, Statement>();
        }

        internal IDictionary<string, Statement> StatementsNameTable
        {
            get { return this.statementNames; }
        }
    }
}

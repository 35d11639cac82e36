/*
 * Carries the options for one script run; the constructor defaults to client-side execution, the
 * resource-script XML content type and a loop limit of Int32.MaxValue.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Threading;
    using Microsoft.LiveFX;

    internal sealed class ResourceScriptParameters
    {
        public ResourceScriptParameters()
        {
            this.RunningAtServer = false;
            this.ContentType = "application/resourceScript+xml";
            // Int32.MaxValue leaves loops effectively unbounded unless a caller sets a lower
            // limit.
            this.MaxLoopIterations = Int32.MaxValue;
        }

        public string ContentType { get; set; }
        public Action AsyncCallback { get; set; }
        public ManualResetEvent SyncEvent { get; set; }
        public Resource Resource { get; set; }
        public bool RunningAtServer { get; set; }
        public int MaxLoopIterations { get; set; }
    }
}

/*
 * The kinds of web request and of executor work item, the callback that resumes a statement once
 * its web request is done, and the services a script run looks up: the thread service that runs
 * the executor's work, the web operation service that sends requests and the optional tracing
 * service.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System.Threading;

    internal enum WebOperationType
    {
        ServicePost,
        CreateEntry,
        ReadEntry,
        UpdateEntry,
        DeleteEntry,
        ReadHeaders,
        ReadCollection,
        PostCollection,
        CreateMediaEntry,
        ReadMediaEntry,
        UpdateMediaEntry,
        DeleteMediaEntry
    }

    internal enum WorkItemType
    {
        Execute,
        Abort,
        Complete,
        WebOperation
    }

    internal delegate StatementExecutionStatus AsyncWebOperationCallback();

    internal interface IThreadService
    {
        void DoWork(SendOrPostCallback callback, object state);
    }

    internal interface IWebOperationService
    {
        bool ProcessRequest(ScriptExecutor executor, WebOperation webOperation, AsyncWebOperationCallback callback);
    }

    internal interface IScriptTracingService
    {
        void Trace(ScriptExecutor executor, string message, bool isError);
    }
}

/*
 * Namespaces that files of this project import without using any of their types here.
 */
namespace Microsoft.Internal.Web.Utils { }
namespace Microsoft.LiveFX.ResourceModel.Scripting.Services.Json { }
namespace System.Data.DLinq { }

/*
 * What a FoundObject handler tells the Walker to do next, the handler type itself, and the
 * delegate that returns an object's children.
 */
namespace Microsoft.LiveFX
{
    internal enum WalkerAction
    {
        Continue,
        Skip,
        Abort
    }

    internal delegate void WalkerEventDelegate<T>(object sender, WalkerEventArgs<T> e);

    internal delegate T[] EnumerateChildrenDelegate<T>(T parent);
}

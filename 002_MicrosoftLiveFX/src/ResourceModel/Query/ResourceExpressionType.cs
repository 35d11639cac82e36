/*
 * Node types of the resource model's own expression nodes, numbered above every ExpressionType so
 * they are stored in and read back from an Expression's NodeType by casting.
 */
namespace Microsoft.LiveFX.ResourceModel.Query
{
    internal enum ResourceExpressionType
    {
        RootResourceSet = 10000,
        ResourceRoot = RootResourceSet,
        ResourceNavigationProperty,
        ResourceNavigationPropertySingleton,
        KeyPredicate,
        TakeQueryOption,
        SkipQueryOption,
        OrderByQueryOption,
        FilterQueryOption
    }
}

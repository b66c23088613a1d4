/*
 * Checks a permission's dependencies and tracks secured function names marked added or deleted.
 */
namespace Aras.Server.Core.AccessControl
{
    internal interface IIsAllDependsOnExistQuery
    {
        bool Ask(IItemTypePermission permission);
        void MarkAdded(string securedFunctionName);
        void MarkDeleted(string securedFunctionName);
    }
}

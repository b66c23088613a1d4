/*
 * Runs Mac logic over a FetchPermissionsResult for one item type and returns nothing to the
 * caller.
 */
using Aras.IOM;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.CSharpExpressions;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac
{
    internal interface IMacHandler
    {
        void HandleResultWithMacLogic(
            ItemTypeInfo itemType, FetchPermissionsResult result);
    }
}

/*
 * Contract for managing secured database functions. They can be regenerated from a permission, an
 * item type id or a set of start permissions under a strategy and mode, and created or dropped
 * from a permission or a raw name and body. The overload taking only a collection has no strategy
 * or mode.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl
{
    internal interface IItemTypePermissionController
    {
        void RegenerateSecuredFunction(IItemTypePermission permission, RegenerationStrategy strategy, RegenerationMode mode);
        void RegenerateSecuredFunction(string itemTypeId, RegenerationStrategy strategy, RegenerationMode mode);
        void RegenerateSecuredFunctions(IReadOnlyCollection<IItemTypePermission> securedFunctions);
        void RegenerateSecuredFunctions(IEnumerable<IItemTypePermission> startItemTypePermissions, RegenerationStrategy strategy, RegenerationMode mode);

        void CreateSecuredFunction(IItemTypePermission permission);
        void CreateSecuredFunction(string securedFunctionName, string securedFunctionBody);
        void DropSecuredFunction(string securedFunctionName, bool throwExceptionIfNotExists);
    }
}

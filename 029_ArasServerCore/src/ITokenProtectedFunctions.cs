/*
 * Contract for token-protected database functions: a protection token, create, drop and regenerate
 * per permission, and an initial rebuild over many permissions.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl;

namespace Aras.Server.Core
{
	internal interface ITokenProtectedFunctions 
	{
		string FunctionProtectionToken { get; }
		void CreateTokenProtectedFunction(IItemTypePermission permission);
		void DropTokenProtectedFunction(string functionName);
		void RegenerateTokenProtectedFunction(IItemTypePermission permission);
        void PerformInitialSqlModulesRebuild(IEnumerable<IItemTypePermission> itemTypePermissions);
	}
}

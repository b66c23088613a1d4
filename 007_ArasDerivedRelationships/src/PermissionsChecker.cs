/*
 * Checks permissions on items of an item type only when a query reports derived relationship info
 * under domain access control for that type. Ids added to a skip set are left out of every later
 * check on the same instance, and a denied check surfaces as a server error whose looked-up
 * message names the permission type.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships
{
	internal class PermissionsChecker : IDerivedRelationshipsPermissionsChecker
	{
		private readonly IPermissions _permissions;
		private readonly ICacheItemType _cacheItemType;
		private readonly IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> _derivedRelationshipInfoUnderDomainAccessControlQuery;
		private readonly IErrorLookup _errLookup;
		private readonly HashSet<string> _skipCheckPermissionIds;

		internal PermissionsChecker(
			IPermissions permissions,
			ICacheItemType cacheItemType,
			IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>> derivedRelationshipInfoUnderDomainAccessControlQuery,
			IErrorLookup errLookup)
		{
			_permissions = permissions;
			_cacheItemType = cacheItemType;
			_derivedRelationshipInfoUnderDomainAccessControlQuery = derivedRelationshipInfoUnderDomainAccessControlQuery;
			_errLookup = errLookup;
			_skipCheckPermissionIds = new HashSet<string>();
		}

		public void CheckPermissions(
			string itemTypeId,
			string derivedRelationshipFamilyId,
			string[] idList,
			PermissionType permissionType)
		{
			List<DerivedRelationshipInfo> itemTypesUnderDomainAccessControl = _derivedRelationshipInfoUnderDomainAccessControlQuery.Ask(new DerivedRelationshipInfoUnderDomainAccessControlContext(itemTypeId));

			// A null or empty answer means no domain access control applies, so nothing is
			// checked.
			if (itemTypesUnderDomainAccessControl == null || !itemTypesUnderDomainAccessControl.Any())
			{
				return;
			}

			// Example: ids a, b and c with b in the skip set leave a and c to check; if every id
			// is skipped the method returns.
			idList = idList.Except(_skipCheckPermissionIds).ToArray();
			if (!idList.Any())
			{
				return;
			}

			ItemTypeInfo derivedTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId);
			try
			{
				_permissions.CheckPermissions(derivedTypeInfo, idList, permissionType);
			}
			catch (InsufficientPermissionsException e)
			{
				// The original permissions exception is kept as the inner exception.
				throw new InnovatorServerException(_errLookup.Lookup("dr_InsufficientPermissionsException", Server.Core.PermissionsImplementation.PermissionTypeConvert.ToString(permissionType)), e);
			}
		}

		public void AddToSkipCheckPermissionIds(IEnumerable<string> ids)
		{
			_skipCheckPermissionIds.UnionWith(ids);
		}

		public ISet<string> GetSkipCheckPermissionIds()
		{
			// Returns a copy, so callers changing it leave the skip set untouched.
			return new HashSet<string>(_skipCheckPermissionIds);
		}
	}
}

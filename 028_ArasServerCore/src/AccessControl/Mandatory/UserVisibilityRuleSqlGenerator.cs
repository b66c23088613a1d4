/*
 * Supplies the SQL for the HasUserVisibilityPolicyAccess check, chosen by target type name. Each
 * query returns SOURCE_IDENTITY_ID and an ItemId for active rules. It joins relationship rows
 * whose destination is the rule's access identity and keeps only ids listed in the @itemIds
 * parameter, which the caller must bind.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal static class UserVisibilityRuleSqlGenerator
	{
		private static string UserQuery
		{
			get
			{
				return @"SELECT uvr.SOURCE_IDENTITY_ID, unidr_item.DEPARTURE_ID as ItemId
		FROM innovator.[UVP_USERVISIBILITYRULE] uvr
		INNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON
			unidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND
			unidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789' AND
			unidr_item.DEPARTURE_ID IN (SELECT id FROM GenerateTableOfIDs(@itemIds))
		WHERE uvr.IS_ACTIVE = '1'";
			}
		}

		private static string IdentityQuery
		{
			get
			{
				return @"SELECT uvr.SOURCE_IDENTITY_ID, alias.RELATED_ID as ItemId
		FROM innovator.[UVP_USERVISIBILITYRULE] uvr
		INNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON
			unidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND
			unidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789'
		INNER JOIN innovator.[ALIAS] alias ON
			alias.SOURCE_ID = unidr_item.DEPARTURE_ID AND
			alias.RELATED_ID IN (SELECT id FROM GenerateTableOfIDs(@itemIds))
		WHERE uvr.IS_ACTIVE = '1'";
			}
		}

		private static string AliasQuery
		{
			get
			{
				return @"SELECT uvr.SOURCE_IDENTITY_ID, alias.ID as ItemId
		FROM innovator.[UVP_USERVISIBILITYRULE] uvr
		INNER JOIN innovator.[UNIDR_RELATIONSHIP] unidr_item ON
			unidr_item.DESTINATION_ID = uvr.ACCESS_IDENTITY_ID AND
			unidr_item.DR_RELATIONSHIP_ID = 'D54BFC482F8C4FC89E2C44C35479D789' 
		INNER JOIN innovator.[ALIAS] alias ON
				alias.SOURCE_ID = unidr_item.DEPARTURE_ID AND 
				alias.ID IN (SELECT id FROM GenerateTableOfIDs(@itemIds))
		WHERE uvr.IS_ACTIVE = '1'";
			}
		}

		/// <summary>
		/// Type names compare case-insensitively, and any name other than User, Identity or Alias
		/// throws NotSupportedException. Alias returns alias rows by their own ID, Identity returns
		/// them by RELATED_ID, and User takes the relationship's DEPARTURE_ID directly; for
		/// example, identity selects IdentityQuery.
		/// </summary>
		public static string Generate(string typeName)
		{
			return
				!string.Equals(typeName, "User", StringComparison.OrdinalIgnoreCase) &&
				!string.Equals(typeName, "Identity", StringComparison.OrdinalIgnoreCase) &&
				!string.Equals(typeName, "Alias", StringComparison.OrdinalIgnoreCase) ?
					throw new NotSupportedException("HasUserVisibilityPolicyAccess is not supported by " + typeName) :
				string.Equals(typeName, "Alias", StringComparison.OrdinalIgnoreCase) ?
					AliasQuery : string.Equals(typeName, "Identity", StringComparison.OrdinalIgnoreCase) ?
						IdentityQuery : UserQuery;
		}
	}
}

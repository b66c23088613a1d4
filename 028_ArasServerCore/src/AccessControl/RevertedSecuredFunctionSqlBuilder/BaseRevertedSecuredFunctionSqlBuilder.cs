/*
 * Supplies one shared SQL fragment that lists the identities granted get or discover access to a
 * single row aliased ITEM, for use inside an OUTER APPLY; callers must expose PERMISSION_ID,
 * TEAM_ID, CREATED_BY_ID, OWNED_BY_ID and MANAGED_BY_ID on ITEM.
 */
using System.Globalization;

namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;

internal abstract class BaseRevertedSecuredFunctionSqlBuilder
{
    /// <summary>
    /// The first branch resolves the Creator, Owner and Manager system identities to the item's own
    /// identity columns (Creator through the ALIAS row of CREATED_BY_ID) and skips identities
    /// classified as Team. The second branch, joined with UNION ALL, turns team access into the
    /// team members whose role, or the generic Team identity, has such an access row.
    /// </summary>
    protected static string GetOuterApply() => $@"
	SELECT
		CASE
			WHEN accessIdentity.[ID] = '{SysIdentities.Creator}' THEN (SELECT alias.[RELATED_ID] FROM innovator.[ALIAS] alias WHERE alias.[SOURCE_ID] = ITEM.[CREATED_BY_ID])
			WHEN accessIdentity.[ID] = '{SysIdentities.Owner}' THEN ITEM.[OWNED_BY_ID]
			WHEN accessIdentity.[ID] = '{SysIdentities.Manager}' THEN ITEM.[MANAGED_BY_ID]
			ELSE accessIdentity.[ID]
		END IdentityId
	FROM innovator.[ACCESS] acs
	INNER JOIN innovator.[IDENTITY] accessIdentity ON accessIdentity.[ID] = acs.[RELATED_ID]
	WHERE  acs.[SOURCE_ID] = ITEM.[PERMISSION_ID]
		AND(acs.[CAN_GET] = '1' OR acs.[CAN_DISCOVER] = '1')
		AND(accessIdentity.[CLASSIFICATION] IS NULL OR accessIdentity.[CLASSIFICATION] <> 'Team')
	UNION ALL
	SELECT
		ti.[RELATED_ID] IdentityId
	FROM innovator.[TEAM_IDENTITY] ti
	INNER JOIN innovator.[ACCESS] acs ON acs.[SOURCE_ID] = ITEM.[PERMISSION_ID]
		AND(acs.[RELATED_ID] = ti.[TEAM_ROLE]
		OR acs.[RELATED_ID] = '{SysIdentities.Team}')
	WHERE ti.[SOURCE_ID] = ITEM.[TEAM_ID]
		AND(acs.[CAN_GET] = '1' OR acs.[CAN_DISCOVER] = '1')".ToString(CultureInfo.InvariantCulture);
}

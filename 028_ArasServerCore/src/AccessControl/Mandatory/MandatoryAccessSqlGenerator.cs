/*
 * Builds the SQL fragment that computes mandatory access for one item type from a set of MAC
 * policies. Each policy becomes a CROSS APPLY block aliased [mac_i], whose CASE yields a
 * permission value for the requested @type from the policy's exempt identities and compiled
 * conditions. Joins needed by the compiled conditions are gathered, deduplicated and placed before
 * the environment attribute apply. The caller receives the per-policy value columns with the full
 * statement, or null when there are no policies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class MandatoryAccessSqlGenerator : IAccessSqlGenerator<IEnumerable<MacPolicy>>
	{
		/// <summary>
		/// {0} receives the deduplicated joins from the compiled conditions, and {1} receives the
		/// per-policy CROSS APPLY blocks.
		/// </summary>
		private const string MandatoryAccessCalculatingTemplate = @"/* Mandatory access control */
JOIN [innovator].[User] AS [user] ON [user].id = @cur_user_id
{0}
OUTER APPLY [innovator].[ParseEnvironmentAttributes](@env_attrs) [attribute]
{1}";

		private const string MacPolicyPermissionEvaluateTemplate = @"CROSS APPLY (
	SELECT [id_$_permission] = CASE
		WHEN (@type = 'can_get' AND
			({0} OR
			{1})) THEN 9
		WHEN (@type = 'can_discover' AND
			({0} OR
			{1})) THEN 9
		WHEN (@type = 'can_discover' AND
			({0} OR
			{2})) THEN 1
		WHEN (@type = 'show_permissions_warning' AND
			({0} OR
			{3} OR {1} OR {2})) THEN 9
		WHEN (@type = 'can_update' AND
			({0} OR
			{4})) THEN 9
		WHEN (@type = 'can_delete' AND
			({0} OR
			{5})) THEN 9
		WHEN (@type = 'can_change_access') THEN 9
		ELSE 0
	END
) {6}";

		private readonly MacConditionCompiler _macConditionCompiler;

		public MandatoryAccessSqlGenerator(MacConditionCompiler macConditionCompiler)
		{
			_macConditionCompiler = macConditionCompiler;
		}

		public AccessControlStatement GenerateSql(ItemTypeInfo itemType, IEnumerable<MacPolicy> macPolicies)
		{
			// The index gives each policy a unique alias: the first policy gets [mac_0], the
			// second [mac_1], and so on.
			var policiesNecessaryDataTuples = macPolicies.Select((p, i) => GenerateMacPolicySql(itemType, p, i)).ToList();

			if (!policiesNecessaryDataTuples.Any())
			{
				// With no policies no mandatory SQL is produced at all, so callers must handle
				// null.
				return null;
			}

			var functionPermissionValues = policiesNecessaryDataTuples.Select(s => s.Item1).ToList();
			// Joins are collected per policy in a case-insensitive set, and are also
			// deduplicated across policies.
			var necessaryJoins = string.Join("\r\n", policiesNecessaryDataTuples.SelectMany(s => s.Item3).Distinct(StringComparer.OrdinalIgnoreCase));
			// The blocks follow one another in policy order, each ending with its own alias.
			var functionBody = string.Join(string.Empty, policiesNecessaryDataTuples.Select(s => s.Item2));
			var sqlStatement = string.Format(CultureInfo.InvariantCulture, MandatoryAccessCalculatingTemplate, necessaryJoins, functionBody);

			return new AccessControlStatement(functionPermissionValues, sqlStatement);
		}

		private (string, string, ISet<string>) GenerateMacPolicySql(ItemTypeInfo itemType, MacPolicy macPolicy, int index)
		{
			// There is one set per policy, filled as each of its five conditions is compiled, so a
			// join needed by several conditions appears once.
			var requiredJoins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var tableAlias = GetMacPolicyTableAlias(index);

			var sqlTemplate = string.Format(
				CultureInfo.InvariantCulture,
				MacPolicyPermissionEvaluateTemplate,
				GenerateExemptIdentitiesSql(macPolicy),
				GetSqlByMacCondition(itemType, macPolicy.Get, requiredJoins),
				GetSqlByMacCondition(itemType, macPolicy.Discover, requiredJoins),
				GetSqlByMacCondition(itemType, macPolicy.ShowPermissionWarning, requiredJoins),
				GetSqlByMacCondition(itemType, macPolicy.Update, requiredJoins),
				GetSqlByMacCondition(itemType, macPolicy.Delete, requiredJoins),
				tableAlias);

			// Returns the value column (for index 0, [mac_0].id_$_permission), the CROSS APPLY
			// block, and the joins that block needs.
			return (GetMacPolicyPermissionValueAlias(tableAlias), sqlTemplate, requiredJoins);
		}

		private string GetSqlByMacCondition(ItemTypeInfo itemType, MacCondition macCondition, ISet<string> requiredJoins)
		{
			var visitorResult = _macConditionCompiler.Compile(macCondition, itemType);

			requiredJoins.UnionWith(visitorResult.JoinStatements);

			return visitorResult.Sql;
		}

		private static string GetMacPolicyTableAlias(int index)
		{
			return FormattableString.Invariant($"[mac_{index}]");
		}

		private static string GetMacPolicyPermissionValueAlias(string tableAlias)
		{
			return FormattableString.Invariant($"{tableAlias}.id_$_permission");
		}

		private static string GenerateExemptIdentitiesSql(MacPolicy policy)
		{
			// Each exempt identity becomes an EXISTS test that its escaped id occurs in
			// @identity_list. The binary collation makes the match exact and case-sensitive. The
			// tests are joined with OR and wrapped in parentheses.
			if (policy.ExemptIdentities.Any())
			{
				var identityConditions = string.Join(
					" OR\r\n\t\t\t",
					policy.ExemptIdentities.Select(i => FormattableString.Invariant($"EXISTS(SELECT * FROM (SELECT CHARINDEX(N'{SqlQueryHelper.EscapeString(i.Id)}' COLLATE Latin1_General_BIN2, @identity_list) AS ci) sci WHERE sci.ci > 0)")));

				return FormattableString.Invariant($"({identityConditions})");
			}

			// With no exempt identities this test is always false, so only the compiled conditions
			// decide the permission.
			return "1 = 0";
		}
	}
}

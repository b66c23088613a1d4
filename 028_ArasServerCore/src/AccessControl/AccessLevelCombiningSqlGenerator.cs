using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Server.Core.AccessControl
{
	/// <summary>
	/// Generates SQL statement for combining permission ids.
	/// If the permission is defined by only one access control statement (access level) - then SQL statement
	/// will just return this id, otherwise a special CASE for combining ids will be applied.
	/// </summary>
	internal sealed class AccessLevelCombiningSqlGenerator
	{
		private const string AccessLevelCombiningTemplate = "CROSS APPLY (SELECT id_$_permission = {0}) permission_value";

		/// <summary>
		/// For get or discover requests, a combined level of at least 9 yields 9 and at least 1
		/// yields 1. For any other request type, only at least 9 yields 9. Everything else is 0.
		/// </summary>
		private const string SeveralAccessLevelsCombiningTemplate =
"CROSS APPLY (\r\n\tSELECT id_$_permission = CASE\r\n\t\tWHEN ((@type = 'can_get' OR @type = 'can_discover') AND ({0})) THEN 9\r\n\t\tWHEN ((@type = 'can_get' OR @type = 'can_discover') AND ({1})) THEN 1\r\n\t\tWHEN ({2}) THEN 9\r\n\t\tELSE 0\r\n\tEND\r\n) permission_value";

		/// <param name="orStatements">List of 'OR' statements.</param>
		/// <param name="andStatements">List of 'AND' statements.</param>
		public static string GenerateSql(
			IReadOnlyList<AccessControlStatement> orStatements,
			IReadOnlyList<AccessControlStatement> andStatements)
		{
			// At least one statement is required; with none there is nothing to combine.
			if (orStatements.Count == 0 && andStatements.Count == 0)
			{
				throw new ArgumentException("No access statements.");
			}

			var orIdentifiers = orStatements.SelectMany(s => s.Identifiers).ToList();
			var andIdentifiers = andStatements.SelectMany(s => s.Identifiers).ToList();

			// A single identifier needs no CASE and is used directly as the permission id.
			if (orIdentifiers.Count + andIdentifiers.Count == 1)
			{
				var identifier = orIdentifiers.Concat(andIdentifiers).Single();
				return string.Format(CultureInfo.InvariantCulture, AccessLevelCombiningTemplate, identifier);
			}

			// The first and third placeholders both receive the level-9 condition, and the second
			// receives the level-1 condition.
			return string.Format(
				CultureInfo.InvariantCulture,
				SeveralAccessLevelsCombiningTemplate,
				AccessLevelIsGreaterOrEqualThan(9, orStatements, andStatements),
				AccessLevelIsGreaterOrEqualThan(1, orStatements, andStatements),
				AccessLevelIsGreaterOrEqualThan(9, orStatements, andStatements));
		}

		private static string AccessLevelIsGreaterOrEqualThan(
			int accessLevel,
			IEnumerable<AccessControlStatement> orStatements,
			IEnumerable<AccessControlStatement> andStatements)
		{
			// Each 'AND' identifier becomes its own conjunct, and all 'OR' identifiers form one
			// extra disjunction. For example, ands a,b and ors c,d at level 9 give "(a >= 9) AND
			// (b >= 9) AND (c >= 9 OR d >= 9)".
			IEnumerable<string> intersectConditions = orStatements
				.SelectMany(s => s.Identifiers)
				.Select(identifier => CheckAccessLevelConditionSql(identifier, accessLevel));

			IEnumerable<string> unionConditions = andStatements
				.SelectMany(s => s.Identifiers)
				.Select(identifier => CheckAccessLevelConditionSql(identifier, accessLevel));

			const string separator = " AND ";

			// When there are no 'OR' identifiers, no disjunction is added as a conjunct.
			return string.Join(
				separator,
				unionConditions
					.Concat(intersectConditions.Any()
						? new List<string> { string.Join(" OR ", intersectConditions) }
						: new List<string>())
					.Select(c => FormattableString.Invariant($"({c})")));
		}

		private static string CheckAccessLevelConditionSql(string identifier, int accessLevel)
			=> FormattableString.Invariant($"{identifier} >= {accessLevel}");
	}
}

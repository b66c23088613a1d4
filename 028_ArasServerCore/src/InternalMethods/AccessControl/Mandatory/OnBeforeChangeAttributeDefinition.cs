/*
 * Blocks a change to an item attribute definition while the attribute it belongs to appears in a
 * condition of an Active policy. Main reads the request id and loads the matching item attribute,
 * then fetches the Active policies and parses each of their conditions. A visitor walks each
 * parsed expression and reports whether the attribute name occurs. The parser, policy query,
 * database and error lookup are built once in the constructor and reused on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

namespace Aras.Server.Core.InternalMethods.AccessControl.Mandatory
{
	internal class OnBeforeChangeAttributeDefinition : IInternalMethod
	{
		private readonly MacConditionParser _macConditionParser;
		private readonly IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>> _findMacPolicyByStateQuery;
		private readonly IDatabase _database;
		private readonly IErrorLookup _errorLookup;

		public OnBeforeChangeAttributeDefinition(
			IDatabase database,
			ICacheItemType cacheItemType,
			ICacheIdentity cacheIdentity,
			IServerConnection serverConnection,
			ICacheProperties cacheProperties,
			IErrorLookup errorLookup,
			IXProperties xProperties,
			ICachePermissions cachePermissions)
		{
			_errorLookup = errorLookup;
			_database = database;

			var innovator = new Innovator(serverConnection);
			_macConditionParser = new MacConditionParser(innovator, cacheProperties, errorLookup, xProperties, cachePermissions);
			_findMacPolicyByStateQuery = new SqlFindMacPoliciesByStateQuery(database, cacheItemType, cacheIdentity);
		}

		/// <summary>
		/// Runs before an item attribute definition is changed or deleted, and refuses while a
		/// condition of an Active policy refers to the item attribute the definition belongs to.
		/// </summary>
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			string id = Soap.GetNotNullRequestItem(inDom, _errorLookup).GetNotEmptyId(_errorLookup);
			var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, id } };
			// The request id is a definition id, so the lookup filters on the definition's ID
			// column. SingleOrDefault yields null when no row matches, and Main then lets the
			// change through.
			var itemAttribute = FindItemAttributeByIdQuery.Read(_database.InnDatabase, "WHERE def.[ID] = @id", parameters).SingleOrDefault();
			if (itemAttribute != null && IsUsedInActiveMacPolicy(itemAttribute.Name))
			{
				throw new InnovatorServerException(_errorLookup.Lookup("ac_ForbidAttrDefinitionChange", itemAttribute.Name));
			}
		}

		private bool IsUsedInActiveMacPolicy(string itemAttributeName)
		{
			var policies = _findMacPolicyByStateQuery.Ask(new FindMacPoliciesByStateContext("Active"));

			return policies.Any(policy => IsItemAttributeUsedInActiveMacPolicy(policy, itemAttributeName));
		}

		private bool IsItemAttributeUsedInActiveMacPolicy(
			MacPolicy policy,
			string name)
		{
			var isItemAttributeUsedInPolicyVisitor = new IsItemAttributeUsedInPolicyVisitor(name);

			// Parse warnings are dropped, and conditions that parse to null are skipped. Select is
			// lazy, so conditions are parsed only until Any finds a match.
			var expressions = policy.EnumerateConditions()
				.Select(c => _macConditionParser.Parse(c, out var warnings))
				.Where(e => e != null);

			var anyExpressions = expressions.Any(expr =>
			{
				expr.Accept(isItemAttributeUsedInPolicyVisitor);
				return isItemAttributeUsedInPolicyVisitor.IsUsed;
			});

			return anyExpressions;
		}
}
}

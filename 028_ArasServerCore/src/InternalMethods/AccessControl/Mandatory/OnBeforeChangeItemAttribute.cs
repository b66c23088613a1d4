/*
 * Blocks a change to an item attribute while its name appears in a condition of an Active policy.
 * Main takes the attribute id from the request, loads the attribute, and checks each Active
 * policy. Each policy's conditions are parsed into expressions and walked by a visitor that looks
 * for the attribute name. A missing attribute or no match lets the change proceed; otherwise Main
 * throws a looked-up error naming the attribute.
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
	internal class OnBeforeChangeItemAttribute : IInternalMethod
	{
		private readonly IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>> _findMacPoliciesByStateQuery;
		private readonly IQuery<string, ItemAttributeInfo> _findItemAttributeByIdQuery;
		private readonly MacConditionParser _macConditionParser;
		private readonly IErrorLookup _errorLookup;

		public OnBeforeChangeItemAttribute(
			ICacheItemType cacheItemType,
			ICacheIdentity cacheIdentity,
			ICachePermissions cachePermissions,
			ICacheProperties cacheProperties,
			IDatabase database,
			IServerConnection serverConnection,
			IXProperties xProperties,
			IErrorLookup errorLookup)
		{
			_errorLookup = errorLookup;

			var innovator = new Innovator(serverConnection);
			_macConditionParser = new MacConditionParser(innovator, cacheProperties, errorLookup, xProperties, cachePermissions);
			_findMacPoliciesByStateQuery = new SqlFindMacPoliciesByStateQuery(database, cacheItemType, cacheIdentity);
			_findItemAttributeByIdQuery = new FindItemAttributeByIdQuery(database);
		}

		/// <summary>
		/// Runs before an item attribute is changed or deleted, and refuses while a condition of an
		/// Active policy refers to the attribute.
		/// </summary>
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			string id = Soap.GetNotNullRequestItem(inDom, _errorLookup).GetNotEmptyId(_errorLookup);
			var itemAttribute = _findItemAttributeByIdQuery.Ask(id);
			if (itemAttribute != null && IsUsedInActiveMacPolicy(itemAttribute))
			{
				throw new InnovatorServerException(_errorLookup.Lookup("ac_ForbidItemAttributeChange", itemAttribute.Name));
			}
		}

		private bool IsUsedInActiveMacPolicy(ItemAttributeInfo itemAttribute)
		{
			// The Active policies are queried again on each call, and Any stops at the first
			// policy that uses the attribute.
			var policies = _findMacPoliciesByStateQuery.Ask(new FindMacPoliciesByStateContext("Active"));

			return policies.Any(policy => IsItemAttributeUsedInActiveMacPolicy(policy, itemAttribute.Name));
		}

		private bool IsItemAttributeUsedInActiveMacPolicy(
			MacPolicy policy,
			string name)
		{
			// One visitor serves all conditions of this policy. Any returns as soon as IsUsed
			// reads true after a visit, and conditions the parser returns as null never reach the
			// visitor.
			var isItemAttributeUsedInPolicyVisitor = new IsItemAttributeUsedInPolicyVisitor(name);

			var expressions = policy.EnumerateConditions()
				.Select(c => _macConditionParser.Parse(c, out var warnings))
				.Where(e => e != null);

			var anyExpressions = expressions.Any(expression =>
			{
				expression.Accept(isItemAttributeUsedInPolicyVisitor);
				return isItemAttributeUsedInPolicyVisitor.IsUsed;
			});

			return anyExpressions;
		}
}
}

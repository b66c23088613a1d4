/*
 * Serves MAC policy operations over the item type, identity and permission caches and the
 * database. Loading active policies and answering whether an item type is controlled both first
 * confirm that the three MAC item types are in the item type cache, and return empty or false
 * otherwise. A single condition parser is shared by the policy validator and by the search for
 * policies that use an environment attribute. Environment attributes can also be reread from the
 * database and passed to a command that works on the same database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory.Queries;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class MacService
	{
		private const string MacPolicyItemTypeName = "mp_MacPolicy";
		private const string MacConditionItemTypeName = "mp_MacCondition";
		private const string MacPolicyControlledType = "mp_MacPolicyControlledType";
		private readonly Innovator _innovator;
		private readonly IDatabase _database;
		private readonly ICacheItemType _cacheItemType;
		private readonly MacPolicyValidator _validator;
		private readonly ICacheIdentity _cacheIdentity;
		private readonly ICachePermissions _cachePermissions;
		private readonly MacConditionParser _conditionParser;

		public MacService(
			Innovator innovator,
			IDatabase database,
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			ICacheIdentity cacheIdentity,
			ICachePermissions cachePermissions,
			Abstractions.Internal.IErrorLookup errorLookup,
			IXProperties xProperties,
			ISessionI18nProvider sessionI18NProvider)
		{
			_innovator = innovator;
			_database = database;
			_cacheItemType = cacheItemType;
			_cacheIdentity = cacheIdentity;
			_cachePermissions = cachePermissions;
			// This parser instance is shared by the validator built below and by
			// IsEnvironmentAttributeUsedInPolicy.
			_conditionParser = new MacConditionParser(
				innovator,
				cacheProperties,
				errorLookup,
				xProperties,
				cachePermissions);

			var environmentAttributeProvider = new FindEnvironmentAttributeByNameQuery(cachePermissions, errorLookup);
			// The condition validator gets its own lookups for environment attributes and for
			// property info, built on the same caches.
			var conditionValidator = new MacConditionValidator(
				_conditionParser,
				environmentAttributeProvider,
				new FindPropertyInfoByPropertyQuery(xProperties, cachePermissions),
				errorLookup,
				sessionI18NProvider);
			_validator = new MacPolicyValidator(
				conditionValidator,
				_conditionParser,
				cacheProperties,
				cachePermissions,
				xProperties,
				errorLookup);
		}

		/// <exception cref="ArgumentNullException">
		/// The <paramref name="macPolicyId"/> was <see langword="null"/> or <see cref="string.Empty"/>.
		/// </exception>
		public MacPolicy GetMacPolicy(string macPolicyId)
		{
			// An empty id is rejected with ArgumentNullException, the same as null.
			if (string.IsNullOrEmpty(macPolicyId))
			{
				throw new ArgumentNullException(nameof(macPolicyId));
			}

			var query = new FindMacPoliciesByIdQuery(_innovator, _cacheItemType, _cacheIdentity);
			var policy = query.Ask(new FindMacPolicyByIdContext(macPolicyId));

			return policy;
		}

		public IReadOnlyCollection<MacPolicy> GetActiveMacPolicies()
		{
			// When the MAC item types are not installed the SQL query is never run, and callers
			// get an empty list rather than an error.
			if (!IsMacPolicyWithRelationshipsImported())
			{
				return Enumerable.Empty<MacPolicy>().ToList();
			}

			var query = new SqlFindMacPoliciesByStateQuery(_database, _cacheItemType, _cacheIdentity);
			// Only policies in the Active state are returned, read through the database rather
			// than through Innovator.
			var policies = query.Ask(new FindMacPoliciesByStateContext("Active"));

			return policies;
		}

		public bool IsItemTypeControlled(string itemTypeId)
		{
			if (!IsMacPolicyWithRelationshipsImported())
			{
				return false;
			}

			// The answer comes from the permissions cache. The import check runs first, so a
			// server without the MAC item types always answers false.
			var isControlled = _cachePermissions.GetMandatoryControlledItemTypeIds().Contains(itemTypeId);

			return isControlled;
		}

		public IReadOnlyCollection<string> ValidateMacPolicy(MacPolicy macPolicy)
		{
			var errors = _validator.Validate(macPolicy);

			return errors;
		}

		public IReadOnlyCollection<MacPolicy> GetMacPoliciesThatUseEnvironmentAttribute(EnvironmentAttributeInfo environmentAttribute)
		{
			// Only active policies are searched, and the attribute is matched by its name.
			var usedPolicies = GetActiveMacPolicies()
				.Where(policy => IsEnvironmentAttributeUsedInPolicy(policy, environmentAttribute.Name))
				.ToList();

			return usedPolicies;
		}

		private bool IsEnvironmentAttributeUsedInPolicy(MacPolicy policy, string name)
		{
			// One visitor serves all conditions of the policy, and IsUsed is read after each
			// expression. Because Select is lazy and Any stops at the first true, later conditions
			// are not even parsed.
			var visitor = new IsEnvironmentAttributeUsedInPolicyVisitor(name);
			var isUsed = policy.EnumerateConditions()
				.Select(c => _conditionParser.Parse(c, out _))
				.Where(e => e != null)
				.Any(expression =>
				{
					expression.Accept(visitor);
					return visitor.IsUsed;
				});

			return isUsed;
		}

		/// <exception cref="ArgumentNullException">
		/// The <paramref name="attributeId"/> was <see langword="null"/>.
		/// </exception>
		public EnvironmentAttributeInfo GetEnvironmentAttribute(string attributeId)
		{
			// Empty ids are rejected as well as null ones.
			if (string.IsNullOrEmpty(attributeId))
			{
				throw new ArgumentNullException(nameof(attributeId));
			}

			var findQuery = new FindEnvironmentAttributeByIdQuery(_cachePermissions);
			var attribute = findQuery.Ask(new FindEnvironmentAttributeByIdContext(attributeId));

			return attribute;
		}

		public void RegeneratePolicyEnvironmentAttributeParser()
		{
			// The attributes are read from the database, not from the cache, before being handed
			// to the command.
			var attributes = new FindEnvironmentAttributesQuery(_database).Ask(EmptyContext.Instance);

			var command = new ChangeParseEnvironmentAttributesFunctionCommand(_database);
			command.Execute(new PolicyEnvironmentAttributeParserContext(attributes));
		}

		private bool IsMacPolicyWithRelationshipsImported()
		{
			// All three item types must be present. The && chain stops at the first one missing,
			// skipping the remaining lookups.
			return IsMacPolicyItemTypeExists() && IsMacConditionItemTypeExists() && IsMacPolicyControlledTypeItemTypeExists();
		}

		private bool IsMacPolicyItemTypeExists()
		{
			return _cacheItemType.TryGetItemType(CriteriaType.Name, MacPolicyItemTypeName) != null;
		}

		private bool IsMacConditionItemTypeExists()
		{
			return _cacheItemType.TryGetItemType(CriteriaType.Name, MacConditionItemTypeName) != null;
		}

		private bool IsMacPolicyControlledTypeItemTypeExists()
		{
			return _cacheItemType.TryGetItemType(CriteriaType.Name, MacPolicyControlledType) != null;
		}
	}
}

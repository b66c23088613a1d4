/*
 * Reports whether a derived relationship may be changed by checking whether its item attribute
 * appears in any Active MAC policy condition. Validate returns an empty list or a single lookup
 * message. The check finds the attribute for the relationship id; only when one exists are Active
 * policies loaded. Each policy's conditions are then parsed and walked by a visitor looking for
 * the attribute name.
 */
using System.Collections.Generic;
using System.Linq;

using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Queries;
using Aras.Server.Core.AccessControl.Mandatory.Validation;

using Aras.IOM;

namespace Aras.DerivedRelationships
{
  internal sealed class DerivedRelationshipValidator
  {
    private readonly MacConditionParser _macConditionParser;
    private readonly IQuery<string, ItemAttributeInfo> _findItemAttributeByDerivedRelationshipIdQuery;
    private readonly IQuery<FindMacPoliciesByStateContext, IReadOnlyCollection<MacPolicy>> _findMacPoliciesByStateQuery;
    private readonly IErrorLookup _errorLookup;

    internal DerivedRelationshipValidator(
        ICacheItemType cacheItemType,
        ICacheIdentity cacheIdentity,
        ICacheProperties cacheProperties,
        ICachePermissions cachePermissions,
        IXProperties xProperties,
        Innovator innovator,
        IDatabase database,
        IErrorLookup errorLookup)
    {
      _errorLookup = errorLookup;
      _findItemAttributeByDerivedRelationshipIdQuery = new FindItemAttributeByDerivedRelationshipIdQuery(database);
      _findMacPoliciesByStateQuery = new SqlFindMacPoliciesByStateQuery(
              database,
              cacheItemType,
              cacheIdentity);
      _macConditionParser = new MacConditionParser(innovator, cacheProperties, errorLookup, xProperties, cachePermissions);
    }

    /// <summary>
    /// Throws on null input; a relationship with no linked item attribute always validates with no
    /// errors.
    /// </summary>
    internal IReadOnlyCollection<string> Validate(DerivedRelationshipInfo derivedRelationship)
    {
      if (derivedRelationship == null)
      {
        throw new System.ArgumentNullException("derivedRelationship");
      }

      List<string> errors = new List<string>();
      if (IsUsedInActiveMacPolicy(derivedRelationship))
      {
        string msg = _errorLookup.Lookup("ac_ForbidDrRelationshipChange");
        errors.Add(msg);
      }

      return errors;
    }

    private bool IsUsedInActiveMacPolicy(DerivedRelationshipInfo derivedRelationship)
    {
      ItemAttributeInfo itemAttribute = _findItemAttributeByDerivedRelationshipIdQuery.Ask(derivedRelationship.Id);
      if (itemAttribute == null)
      {
        return false;
      }

      // Policies are queried only when an item attribute was found, and only those in the Active
      // state are considered.
      IReadOnlyCollection<MacPolicy> activePolicies = _findMacPoliciesByStateQuery.Ask(new FindMacPoliciesByStateContext("Active"));
      return activePolicies.Any(policy => IsItemAttributeUsedInActiveMacPolicy(policy, itemAttribute.Name));
    }

    private bool IsItemAttributeUsedInActiveMacPolicy(MacPolicy policy, string name)
    {
      // One visitor is shared by all conditions of this policy. Any stops at the first parsed
      // expression after which IsUsed reads true.
      var visitor = new IsItemAttributeUsedInPolicyVisitor(name);
      return policy.EnumerateConditions()
        .Select(c => _macConditionParser.Parse(c, out _))
        .Where(e => e != null)
        .Any(expression =>
        {
          expression.Accept(visitor);
          return visitor.IsUsed;
        });
    }
  }
}

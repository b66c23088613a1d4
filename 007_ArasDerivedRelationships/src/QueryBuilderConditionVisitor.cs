/*
 * Collects, per item type id, the names of the properties referenced in a query builder condition
 * as the visitor walks over it.
 */
using System;
using System.Collections.Generic;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships
{
  // Just to have a convenient way to visit Property-s used by a provided query builder condition
  internal class QueryBuilderConditionVisitor : ExpressionVisitorEmpty
  {
    /// <summary>
    /// Throws InvalidOperationException when the property, its query item property, its query item
    /// or its item type id is null or empty.
    /// </summary>
    public override void Visit(Property value)
    {
      if (string.IsNullOrEmpty(value?.QueryItemProperty?.QueryItem?.ItemTypeId))
      {
        throw new InvalidOperationException();
      }

      string itemTypeId = value.QueryItemProperty.QueryItem.ItemTypeId;
      if (!VisitedPropertyNamesByItemTypeId.ContainsKey(itemTypeId))
      {
        VisitedPropertyNamesByItemTypeId.Add(itemTypeId, new List<string>());
      }

      // Names are appended without removing duplicates, so a property used twice in a condition
      // appears twice in the list.
      VisitedPropertyNamesByItemTypeId[itemTypeId].Add(value.QueryItemProperty.Name);
    }

    public Dictionary<string, List<string>> VisitedPropertyNamesByItemTypeId { get; } = new Dictionary<string, List<string>>();
  }
}

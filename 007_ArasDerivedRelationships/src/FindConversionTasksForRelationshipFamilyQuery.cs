/*
 * Finds ConversionTasks created by the dr_DerivedRelationshipGeneratorRule rule whose user_data
 * contains a relationship family id. Each task is fetched together with its
 * ConversionTaskEventHandler relationships. Every returned item is wrapped as a ConversionTask,
 * and only errors that are not empty-result responses are thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
  internal sealed class FindConversionTasksForRelationshipFamilyQuery : IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>>
  {
    private readonly Innovator _innovator;

    public FindConversionTasksForRelationshipFamilyQuery(Innovator innovator)
    {
      _innovator = innovator;
    }

    public IReadOnlyCollection<ConversionTask> Ask(FindConversionTasksForRelationshipFamilyContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      Item filterItem = _innovator.newItem("ConversionTask");
      Item rule = _innovator.newItem("ConversionRule");
      rule.setProperty("name", "dr_DerivedRelationshipGeneratorRule");
      // The rule is matched by name through a nested item, so no rule id needs to be known
      // beforehand.
      filterItem.setPropertyItem("rule_id", rule);
      // Wildcards on both sides with the like condition make this a substring match, so any
      // user_data mentioning the id qualifies.
      filterItem.setProperty("user_data", string.Format(CultureInfo.InvariantCulture, "*{0}*", context.RelationshipFamilyId));
      filterItem.setPropertyCondition("user_data", "like");


      Item subEventEh = _innovator.newItem("ConversionTaskEventHandler", "get");
      filterItem.addRelationship(subEventEh);

      Item response = filterItem.apply("get");

      // An error that isEmpty reports as "no items" is not thrown, so finding no tasks is not a
      // failure here.
      if (response.isError() && !response.isEmpty())
      {
        throw new InnovatorServerException(response.dom);
      }

      return response.Enumerate().Select(i => new ConversionTask { Item = i }).ToList();
    }
  }
}

/*
 * Reports a "NotSupportedAction" violation when an item's action attribute is not among the
 * actions passed to the constructor. A missing attribute counts as an empty string, so it is
 * rejected unless an empty string is in the allowed list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal class ItemActionAnalyzer : IItemAnalyzer
  {
    private readonly IReadOnlyCollection<string> _allowedActions;

    public ItemActionAnalyzer(IReadOnlyCollection<string> allowedActions)
    {
      _allowedActions = allowedActions ?? throw new ArgumentNullException(nameof(allowedActions));
    }

    public void Analyze(ItemAnalysisContext itemAnalysisContext)
    {
      var item = itemAnalysisContext.Model;
      string action = item.Item.GetAttributeNode("action")?.Value ?? string.Empty;
      // == compares ordinally and is case-sensitive, so "Add" does not match an allowed "add".
      if (!_allowedActions.Any(allowedAction => allowedAction == action))
      {
        var violation = new Violation(
          "NotSupportedAction",
          string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.NotSupportedAction, action),
          new ViolationLocation(item.Item));

        itemAnalysisContext.ReportViolation(violation);
      }
    }
  }
}

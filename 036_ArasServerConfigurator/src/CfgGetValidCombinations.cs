/*
 * Lists the valid value combinations of a configurator scope for a Method-type request item and
 * writes them into the response as XML or JSON. Main checks the item, builds the scope from the
 * required targetScope property item, and reads a condition expression, an optional select list, a
 * response format and optional offset and fetch paging values. It then opens a solver on the
 * scope, enumerates the combinations, pages them, and converts them against the variables that the
 * select list picks out. A bad fetch or offset value throws before any solver is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core.Configurator;
using Aras.Server.Core;
using Aras.IOM;

namespace Aras.Server.Configurator
{
  internal class CfgGetValidCombinations : IInternalMethod
  {
    private readonly Abstractions.Internal.IConfiguratorServices _configurator;
    private readonly Abstractions.Internal.IScopeResolverModule _scopeResolver;
    private readonly IServerConnection _iomConnection;

    public CfgGetValidCombinations(Abstractions.Internal.IConfiguratorServices configurator, Abstractions.Internal.IScopeResolverModule scopeResolver, IServerConnection serverConnection)
    {
      _iomConnection = serverConnection;
      _configurator = configurator;
      _scopeResolver = scopeResolver;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      // The request item must be a Method item (checked by type name or typeId) and must carry a
      // targetScope property item; either failure throws before any solving.
      var thisItem = new Innovator(_iomConnection).getItemInDom(inDom);

      CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException(thisItem?.node);

      var targetScopeElement = thisItem.getPropertyItem("targetScope");
      CfgInternalMethodHelper.CheckNotNullAndThrowException(targetScopeElement, "'targetScope' node must be provided");

      var scope = _scopeResolver.BuildScope(targetScopeElement);

      // The condition child holds XML as text, and that text is parsed into an expression. With no
      // condition child, a null node goes to the converter.
      var conditionExpression = GetConditionExpression(thisItem.node);
      // A null select list (attribute absent or empty) means that every scope variable is
      // reported.
      var selectVariables = GetSelectOperands(thisItem.getAttribute("select"));

      // Enum.TryParse is case-sensitive here, so a missing value, an unknown value or "xml"
      // written in lower case all fall back to JSON.
      var hasResponseFormatParameter = System.Enum.TryParse(thisItem.getAttribute("responseFormat"), out ResponseFormat responseFormat);
      responseFormat = hasResponseFormatParameter ? responseFormat : ResponseFormat.JSON;

      // Empty or missing paging attributes leave no limit. Non-numeric or negative values throw a
      // FormatException, and zero is accepted.
      var fetchParam = thisItem.getAttribute("fetch");
      var offsetParam = thisItem.getAttribute("offset");
      int? fetch = null;
      int? offset = null;
      if (!string.IsNullOrEmpty(fetchParam))
      {
        if (int.TryParse(fetchParam, out var result))
        {
          if (result < 0)
          {
            throw new FormatException("\"fetch\" parameter should be a non-negative number.");
          }
          fetch = result;
        }
        else
        {
          throw new FormatException("It is impossible to convert \"fetch\" parameter into a number.");
        }
      }
      if (!string.IsNullOrEmpty(offsetParam))
      {
        if (int.TryParse(offsetParam, out var result))
        {
          if (result < 0)
          {
            throw new FormatException("\"offset\" parameter should be a non-negative number.");
          }
          offset = result;
        }
        else
        {
          throw new FormatException("It is impossible to convert \"offset\" parameter into a number.");
        }
      }

      // The response is built inside this using block, so the combinations are enumerated before
      // the solver is disposed.
      using (var solver = _configurator.CreateSolver(scope))
      {
        var combinations = solver.FindAllCombinations(selectVariables, conditionExpression);
        // Offset is applied before fetch: offset=10 with fetch=5 yields the 11th to 15th
        // combinations in solver order.
        if (offset.HasValue)
        {
          combinations = combinations.Skip(offset.Value);
        }
        if (fetch.HasValue)
        {
          combinations = combinations.Take(fetch.Value);
        }

        // Output columns default to every scope variable. When a select list is given, only scope
        // variables whose ids appear in it are kept.
        IEnumerable<Variable> variablesForTransformation = scope.VariableList;
        if (selectVariables != null)
        {
          var selectVariableIdsHashed = selectVariables.Select(v => v.Id).ToHashSet();
          // If none of the selected ids exists in the scope, the filter is skipped and all scope
          // variables are used, never an empty set.
          if (variablesForTransformation.Any(selectVariable => selectVariableIdsHashed.Contains(selectVariable.Id)))
          {
            variablesForTransformation = variablesForTransformation
              .Where(selectVariable => selectVariableIdsHashed.Contains(selectVariable.Id));
          }
        }

        var response = Soap.MakeBordersImplementation(outDom);
        // For XML, the converted document's children replace the content of the response node.
        if (responseFormat == ResponseFormat.XML)
        {
          response.InnerXml = SolvedAssumptionToStringNotationConverter.TransformToXml(combinations, variablesForTransformation, new CombinationSetXmlResponseConverterStrategy()).DocumentElement.InnerXml;
          return;
        }
        // For JSON, the serialized text becomes the response node's text content.
        response.InnerText = SolvedAssumptionToStringNotationConverter.TransformToJson(combinations, variablesForTransformation, new CombinationSetJsonResponseConverterStrategy());
      }
    }

    private static ExpressionBase GetConditionExpression(XmlElement condition)
    {
      return ExpressionConverter.Instance.
                                   FromXml(CfgInternalMethodHelper.GetXmlNodeFromString(condition.SelectSingleNode("condition")?.InnerText));
    }

    /// <summary>
    /// Splitting "a,,b" gives two ids because empty entries are dropped. Each id becomes a new
    /// Output variable that carries only its Id, which is enough for the solver's select list and
    /// for the id filter in Main.
    /// </summary>
    private static List<Variable> GetSelectOperands(string valueToParse)
    {
      if (string.IsNullOrEmpty(valueToParse))
      {
        return null;
      }

      return valueToParse.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).
                                                   Select(variableId => new Variable(behaviorType: BehaviorType.Output) { Id = variableId }).
                                                   ToList();
    }
  }
}

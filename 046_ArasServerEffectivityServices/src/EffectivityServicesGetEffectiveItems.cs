/*
 * Handles an OnGet request for effectivity expression items. It removes the incoming definition
 * criterion and runs the normal get, or a get limited to explicit parent ids during a
 * query-builder execution. It then removes every returned item whose stored expression is not
 * resolved for the requested definition within the given scope. Main first checks the request: at
 * most one definition node, exactly one effs_scope_id using the eq condition, and an item type
 * that is a poly source. For query executions the request is then rewritten to the surviving ids
 * and fetched again. If no items remain, a no-items-found fault is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Configurator;

namespace Aras.Server.EffectivityServices
{
  internal class EffectivityServicesGetEffectiveItems : EffectivityServicesGetEffectiveItemsBase, IInternalMethod
  {
    /// <summary>
    /// A non-empty value of this attribute on the request item is what IsQueryExecution treats as a
    /// query-builder run.
    /// </summary>
    private const string QueryBuilderExecutionEngineValidationAttributeName =
      "queryValidationUuid";

    /// <summary>
    /// During a query execution, this value is copied into a source_id "in" condition in place of
    /// the plain base get.
    /// </summary>
    private const string QueryBuilderExecutionEngineParentIdsAttributeName =
      "parent_ids_for_effectivity_service";

    private readonly IConfiguratorServices _configurator;

    private readonly IErrorLookup _errorLookup;

    private readonly IGetItem _getItem;

    public EffectivityServicesGetEffectiveItems(
      IConfiguratorServices configurator,
      IErrorLookup errorLookup,
      IGetItem getItem,
      ICacheEffectivityServices cacheEffectivityServices,
      ICacheItemType cacheItemType,
      ICacheMethod cacheMethod,
      IScopeResolverModule scopeResolver,
      IServerConnection serverConnection
    )
      : base(cacheEffectivityServices, cacheItemType, cacheMethod, scopeResolver, serverConnection)
    {
      _configurator = configurator;
      _errorLookup = errorLookup;
      _getItem = getItem;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
      OnGetEventArgs? onGetEventArgs = eventData as OnGetEventArgs;
      if (onGetEventArgs == null)
      {
        throw new NotSupportedException("The method can be fired only for the OnGet event");
      }

      onGetEventArgs.TemporaryFlagForIR058161PreventsExceptionThrownFromGetItem = true;
      XmlElement baseRequestItemXml = Soap.GetNotNullRequestItem(inDom, _errorLookup);
      XmlElement expressionDefinitionXml = SelectSingleNodeOrThrowException(
        baseRequestItemXml,
        SelectNodeVerificationBehavior.AtMostOne,
        "and/definition | definition"
      );
      // If the definition node is missing or its text does not parse to an expression, it is not
      // an effectivity query. The node is removed so the base get does not match on it, and the
      // unfiltered result is returned.
      ExpressionBase? inputDefinitionExpression = GetExpressionFromExpressionString(
        expressionDefinitionXml?.InnerText
      );
      if (inputDefinitionExpression == null)
      {
        expressionDefinitionXml?.ParentNode?.RemoveChild(expressionDefinitionXml);
        onGetEventArgs.BaseGetItem(outDom);
        return;
      }

      // Both the definition and the scope id accept only equality, since their values are used as
      // single terms and ids, not as patterns.
      VerifyPermittedNodeAttributeValueOrThrowException(
        expressionDefinitionXml,
        "condition",
        new[] { "eq" }
      );

      ItemTypeInfo itemTypeInfo = GetItemTypeInfoByNotNullXmlItem(baseRequestItemXml);
      VerifyItemTypeIsRequiredPolySourceOrThrowException(itemTypeInfo.Id);

      XmlElement scopeIdXml = SelectSingleNodeOrThrowException(
        baseRequestItemXml,
        SelectNodeVerificationBehavior.ExactlyOne,
        "and/effs_scope_id | effs_scope_id"
      );
      VerifyPermittedNodeAttributeValueOrThrowException(
        scopeIdXml,
        "condition",
        new[] { "eq" }
      );
      string scopeItemId = scopeIdXml.InnerText;
      if (string.IsNullOrEmpty(scopeItemId))
      {
        throw new ArgumentException(
          FormattableString.Invariant(
            $"'effs_scope_id' node must have a proper value: '{scopeIdXml.OuterXml}'"));
      }

      // The scope id must be non-empty before this point. Scope content is checked before any item
      // is fetched.
      Scope scope = BuildEffectivityScope(scopeItemId);

      VerifyPermittedScopeContent(scope);

      // The terms are extracted while the definition node is still available. The next step
      // removes it from the request.
      Dictionary<string, List<ExpressionTerm>> inputDefinitionTermsGroupedByVariableIds
        = GetTermsFromInputDefinitionExpressionGroupedByVariableIdsWithCheck(inputDefinitionExpression);

      // The definition is matched by the solver rather than as a stored text value, so the node
      // must not reach the get.
      RemoveIncomingCriteriaNodes(new XmlNode[] { expressionDefinitionXml });

      // Returned items must carry the id, definition and source_id values that
      // ResolveExpressionItems reads.
      SetSelectAttrBeforeContinueOnGet(baseRequestItemXml);
      bool isQueryExecution = IsQueryExecution(baseRequestItemXml);

      string? parentIds = baseRequestItemXml.GetAttribute(QueryBuilderExecutionEngineParentIdsAttributeName);
      // The explicit-parent get runs only for query executions that carry parent ids. If it ends
      // in a fault, the base get runs instead on the same outDom.
      if (!isQueryExecution || string.IsNullOrEmpty(parentIds) ||
          !GetExpressionItemsBasedOnExplicitParents(parentIds, baseRequestItemXml, outDom))
      {
        onGetEventArgs.BaseGetItem(outDom);
      }

      if (Soap.HasAnyFault(outDom))
      {
        return;
      }

      // Removes the unresolved Item nodes from outDom's Result in place.
      ResolveExpressionItems(outDom, scope, inputDefinitionTermsGroupedByVariableIds);
      XmlNode getItemResult = outDom.SelectSingleNode(
        "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
      // The request is reduced to an id "in" list of the items that survived, and the base get is
      // run again. For example, surviving ids A and B give the condition in 'A','B' with
      // select="id".
      if (isQueryExecution)
      {
        XmlNodeList getInt32ItemIds = getItemResult.SelectNodes("./Item");
        AdjustRequestNodeForQueryExecutionCount(
          baseRequestItemXml,
          getInt32ItemIds
            .Cast<XmlNode>()
            .Select(itemNode => AmlXml.GetItemProperty(itemNode, "id")));
        onGetEventArgs.BaseGetItem(outDom);
      }

      // Checks the Result node found before the repeat get. An empty result after filtering
      // becomes a GetItem_NoItemsFound fault that quotes the whole incoming request.
      if (!getItemResult.HasChildNodes)
      {
        string message = string.Format(
          CultureInfo.InvariantCulture,
          "No items of type '{0}' found using the criteria: {1}{2}{1}",
          itemTypeInfo.Name,
          "\r\n",
          inDom.OuterXml
        );
        Soap.SetErrorMessage(outDom, Core.FaultCodes.GetItem_NoItemsFound, message);
      }
    }

    internal static bool IsQueryExecution(XmlElement requestItemXml)
    {
      if (!string.IsNullOrEmpty(requestItemXml.GetAttribute(QueryBuilderExecutionEngineValidationAttributeName)))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Mutates the request item: source_id is set to the given ids with condition "in", and the get
    /// runs on the request's owning document. Returns true only when outDom carries no fault.
    /// </summary>
    private bool GetExpressionItemsBasedOnExplicitParents(
      string sourceIds,
      XmlElement requestItemXml,
      XmlDocument outDom
    )
    {
      XmlItem.SetItemProperty(requestItemXml, "source_id", sourceIds);
      AmlXml.SetItemPropertyAttribute(
        requestItemXml,
        "source_id",
        "condition",
        "in");
      XmlDocument inDom = requestItemXml.OwnerDocument;
      _getItem.GetItem(inDom, outDom);
      return !Soap.HasAnyFault(outDom);
    }

    /// <summary>
    /// Accepts only item types listed among the related ids of the expression poly item's morphae.
    /// Any other type ends the request with NotSupportedException.
    /// </summary>
    private void VerifyItemTypeIsRequiredPolySourceOrThrowException(string itemTypeId)
    {
      if (!EffsExpressionPolyItemMorphaeRelatedIds.Contains(itemTypeId))
      {
        throw new NotSupportedException(
          FormattableString.Invariant(
            $"'{itemTypeId}' ItemType should be a poly source for the '{effsExpressionPolyItemTypeName}' ItemType to be processed properly")
        );
      }
    }

    /// <summary>
    /// A null or empty list does nothing. Each node is detached from its own parent.
    /// </summary>
    private static void RemoveIncomingCriteriaNodes(IList<XmlNode> xmlNodesToBeRemoved)
    {
      if (xmlNodesToBeRemoved != null && xmlNodesToBeRemoved.Any())
      {
        foreach (XmlNode xmlNode in xmlNodesToBeRemoved)
        {
          xmlNode.ParentNode.RemoveChild(xmlNode);
        }
      }
    }

    /// <summary>
    /// Every child criterion is removed so that only the id filter constrains the repeated get. An
    /// empty id sequence yields the single value ''.
    /// </summary>
    private static void AdjustRequestNodeForQueryExecutionCount(XmlElement itemXmlElement,
      IEnumerable<string> effectiveItemIds)
    {
      // clean all child nodes
      while (itemXmlElement.ChildNodes.Count > 0)
      {
        itemXmlElement.RemoveChild(itemXmlElement.FirstChild);
      }

      XmlItem.SetItemProperty(itemXmlElement, "id",
        string.Format(CultureInfo.InvariantCulture, "'{0}'", string.Join("','", effectiveItemIds)));
      AmlXml.SetItemPropertyAttribute(itemXmlElement, "id", "condition", "in");
      itemXmlElement.SetAttribute("select", "id");
    }

    private static void SetSelectAttrBeforeContinueOnGet(XmlElement itemXmlElement)
    {
      // A missing select attribute is left missing, so all default properties are returned;
      // select "name" gives "name,id,definition,source_id".
      string select = itemXmlElement.GetAttribute("select") ?? string.Empty;
      if (!string.IsNullOrEmpty(select))
      {
        itemXmlElement.SetAttribute("select", select + ",id,definition,source_id");
      }
    }

    /// <summary>
    /// Parses each returned item's definition, solves all of them against the scope and input terms
    /// at once, and then removes the items whose ids were not resolved.
    /// </summary>
    private void ResolveExpressionItems(
      XmlDocument expressionItemsDom,
      Scope scope,
      Dictionary<string, List<ExpressionTerm>> inputDefinitionTermsGroupedByVariableIds
    )
    {
      Dictionary<string, XmlElement> xmlNodes = new Dictionary<string, XmlElement>();
      Dictionary<string, ExpressionBase> expressions = new Dictionary<string, ExpressionBase>();
      XmlNodeList expressionItemXmlNodes =
        expressionItemsDom
          .SelectSingleNode(
            "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result")
          .SelectNodes("./Item");
      foreach (XmlNode expressionItemXmlNode in expressionItemXmlNodes)
      {
        XmlNode? definitionIdXml = expressionItemXmlNode.SelectSingleNode("definition");
        string? definitionId = definitionIdXml?.InnerText;
        // An item with no definition text never enters xmlNodes, so it stays in the result.
        if (definitionIdXml == null || string.IsNullOrEmpty(definitionId))
          continue;

        XmlElement expressionItemXml = (XmlElement)expressionItemXmlNode;
        string itemId = expressionItemXml.GetAttribute("id");
        // When an id appears more than once, only its first Item node is tracked. Later copies are
        // never removed.
        if (expressions.ContainsKey(itemId))
          continue;

        // A definition that does not parse also leaves its item in the result.
        ExpressionBase? expression = GetExpressionFromExpressionString(definitionId);
        if (expression == null)
          continue;

        xmlNodes.Add(itemId, expressionItemXml);
        // Can throw after the node is recorded, which ends the whole request rather than skipping
        // the item.
        VerifyEligibilityOfEffectivityItemExpressionTerms(expression);
        expressions.Add(itemId, expression);
      }

      // If no expression was collected, the result stays as fetched and no scope terms or solver
      // are created.
      if (expressions.Keys.Count == 0)
      {
        return;
      }

      Dictionary<string, List<ExpressionTerm>> scopeTermsGroupedByVariableIds
        = GetTermsFromScopeGroupedByVariableIdsWithCheck(scope);

      HashSet<string> resolvedEffectivityItemIds;
      // The solver is disposed as soon as the resolved ids are computed, before any XML is
      // changed.
      using (IScopeSolver scopeSolver = _configurator.CreateSolver(scope, true))
      {
        resolvedEffectivityItemIds =
          GetResolvedEffectivityItemIds(
            scopeSolver,
            scopeTermsGroupedByVariableIds,
            inputDefinitionTermsGroupedByVariableIds,
            expressions
          );
      }

      // Only tracked items can be removed. Each removed node must still have a parent in the
      // Result.
      foreach (KeyValuePair<string, XmlElement> keyValuePair in xmlNodes)
      {
        string itemId = keyValuePair.Key;
        if (!resolvedEffectivityItemIds.Contains(itemId))
        {
          XmlElement xmlNode = keyValuePair.Value;
          xmlNode.ParentNode!.RemoveChild(xmlNode);
        }
      }
    }
  }
}

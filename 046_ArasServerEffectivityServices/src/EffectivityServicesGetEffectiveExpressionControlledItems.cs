/*
 * Handles an OnGet request that asks for controlled items to be resolved against an effectivity
 * expression. A request opts in through an OR element flagged with
 * effsEnableResolutionTemporaryFlag='1'; without it the normal Get runs unchanged. For a flagged
 * request the OR is validated against an embedded schema and unwrapped, and the scope and input
 * expression are read. The request is then altered so the Get returns source_id, relationship ids
 * and definitions. The result items are built into units, resolved breadth-first with a
 * configurator solver, and those whose expressions don't resolve are removed from the response.
 */
namespace Aras.Server.EffectivityServices
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Xml.Linq;
	using System.Xml.Schema;
	using Aras.IOM;
	using Aras.Server.Configurator.Abstractions;
	using Aras.Server.Configurator.Abstractions.Internal;
	using Aras.Server.Core;
	using Aras.Server.Core.Abstractions.Internal;
	using Aras.Server.Core.Configurator;

	internal class EffectivityServicesGetEffectiveExpressionControlledItems : EffectivityServicesGetEffectiveItemsBase, IInternalMethod
	{
		private const string ResolutionRequestXmlSchemaResourceName = "Aras.Server.EffectivityServices.EffectivityServicesExpressionControlledItemResolutionRequestSchema.xsd";
		/// <summary>
		/// Upper-cases the element's local name so the OR and flag checks match any letter case.
		/// </summary>
		private const string LocalNameToUpperCaseXPathFunction = "translate(local-name(),'abcdefghijklmnopqrstuvwxyz','ABCDEFGHIJKLMNOPQRSTUVWXYZ')";
		/// <summary>
		/// Finds the Result element under a SOAP Envelope/Body whose elements are in the SOAP
		/// envelope namespace or in none.
		/// </summary>
		private const string ResultNodeXPath = "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result";

		private readonly ICacheRelationshipType _cacheRelationshipType;
		private readonly IConfiguratorServices _configurator;
		private readonly IErrorLookup _errorLookup;

		public EffectivityServicesGetEffectiveExpressionControlledItems(
			ICacheRelationshipType cacheRelationshipType,
			IConfiguratorServices configurator,
			IErrorLookup errorLookup,
			ICacheEffectivityServices cacheEffectivityServices,
			ICacheItemType cacheItemType,
			ICacheMethod cacheMethod,
			IScopeResolverModule scopeResolver,
			IServerConnection serverConnection)
			: base(cacheEffectivityServices, cacheItemType, cacheMethod, scopeResolver, serverConnection)
		{
			_cacheRelationshipType = cacheRelationshipType;
			_configurator = configurator;
			_errorLookup = errorLookup;
		}

		#region IInternalMethod

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			// Any event other than OnGet is rejected with NotSupportedException.
			if (!(eventData is OnGetEventArgs eventArgs))
			{
				throw new NotSupportedException("The method can be fired only for the OnGet event");
			}

			/* This is an adapted Aras.Server.Security.SecurityGetSecureCacheGetItem fix for IR-058161.
			   The goal is to prevent exceptions to be thrown before the post-processing of the GetItem call is completed if permissions errors occurred. */
			eventArgs.TemporaryFlagForIR058161PreventsExceptionThrownFromGetItem = true;

			var itemXmlElement = inDom.GetNotNullRequestItem(_errorLookup);

			// Both the schema pattern and the relationship XPath come from these relationship
			// types.
			var effsExpressionRelationshipTypesInfo = GetEffsExpressionRelationshipTypesInfo(itemXmlElement);
			var relationshipItemNodesXPath = GetRelationshipItemNodesXPath(effsExpressionRelationshipTypesInfo);
			// A request without the flagged OR node gets the plain Get and no filtering.
			if (!ConfirmIncomingRequestRequiresResolutionAndCheckRequestFormat(itemXmlElement, effsExpressionRelationshipTypesInfo))
			{
				eventArgs.BaseGetItem(outDom);
				return;
			}
			// Runs after validation, which has already checked the OR node's shape.
			AdjustRequestNodeToRemoveConditionallyRequiredNodes(itemXmlElement);
			// Exactly one effectivity expression relationship must remain in the request after the
			// OR is unwrapped, and its effs_scope_id must be non-empty.
			var effsExpressionRelationshipNode = SelectSingleNodeOrThrowException(itemXmlElement, SelectNodeVerificationBehavior.ExactlyOne, relationshipItemNodesXPath);
			var effectivityItemScopeIdNode = SelectSingleNodeOrThrowException(effsExpressionRelationshipNode, SelectNodeVerificationBehavior.ExactlyOne, "effs_scope_id");
			var effectivityItemScopeId = effectivityItemScopeIdNode.InnerText;
			if (string.IsNullOrEmpty(effectivityItemScopeId))
			{
				throw new ArgumentException($"'effs_scope_id' node must have a proper value: '{effectivityItemScopeIdNode.OuterXml}'");
			}
			// The scope is built and checked before the Get, so a failure here stops the request
			// before any items are queried.
			var scope = BuildEffectivityScope(effectivityItemScopeId);
			VerifyPermittedScopeContent(scope);
			var inputDefinitionNode = SelectSingleNodeOrThrowException(effsExpressionRelationshipNode, SelectNodeVerificationBehavior.AtMostOne, "definition");
			// The input expression is parsed and its terms grouped by variable id for the solver.
			var expression = GetExpressionFromExpressionString(inputDefinitionNode.InnerText);
			var inputDefinitionTermsGroupedByVariableIds = GetTermsFromInputDefinitionExpressionGroupedByVariableIdsWithCheck(expression);
			// These edits must follow reading the definition text, because the next call deletes
			// the definition node from the request.
			AdjustRootRequestNodeBeforeContinueOnGet(itemXmlElement);
			AdjustEffsExpressionRelationshipRequestNodeBeforeContinueOnGet(effsExpressionRelationshipNode, new[] { inputDefinitionNode });

			eventArgs.BaseGetItem(outDom);

			// A faulted Get is returned as is, without resolution.
			if (outDom.HasAnyFault())
			{
				return;
			}
			// A non-empty repeatProp names the property used to link result items into parent and
			// child units; without it each item is resolved on its own.
			var getItemRepeatConfigRepeatPropAttributeValue = itemXmlElement.GetAttribute("repeatProp");
			var controlledItemRootUnits = ConstructControlledItemUnitTreeAndGetRoots(outDom, relationshipItemNodesXPath, getItemRepeatConfigRepeatPropAttributeValue);
			var resolvedControlledItemUnits = GetResolvedControlledItemUnits(controlledItemRootUnits, scope, inputDefinitionTermsGroupedByVariableIds);

			var getItemResolutionResultNode = outDom.SelectSingleNode(ResultNodeXPath);
			var resolvedControlledItemIds = new HashSet<string>(resolvedControlledItemUnits.Select(item => item.ControlledItemId));
			// Only Result items carrying at least one matching relationship are candidates for
			// removal; those whose id is not among the resolved units are dropped.
			foreach (var itemNode in getItemResolutionResultNode.SelectNodes($"Item[{relationshipItemNodesXPath}]").Cast<XmlNode>().Where(itemNode => !resolvedControlledItemIds.Contains(itemNode.GetNodeElement("id"))))
			{
				itemNode.ParentNode.RemoveChild(itemNode);
			}
			// If nothing is left, the response becomes a NoItemsFound fault that quotes the
			// request document.
			if (!getItemResolutionResultNode.HasChildNodes)
			{
				var itemTypeInfo = GetItemTypeInfoByNotNullXmlItem(itemXmlElement);
				var faultDetail = $"No items of type '{itemTypeInfo.Name}' found using the criteria: \r\n{inDom.OuterXml}\r\n";
				outDom.SetErrorMessage(FaultCodes.GetItem_NoItemsFound, faultDetail);
			}
		}

		#endregion

		/// <summary>
		/// Returns false when the item has no child element named OR, in any case, with a flag
		/// attribute in any case equal to '1'. Otherwise it validates that node against the
		/// embedded schema, whose placeholder is replaced by an anchored alternation of the
		/// relationship type names, e.g. types A and B give ^(A|B)$, and no types give ^()$.
		/// </summary>
		internal static bool ConfirmIncomingRequestRequiresResolutionAndCheckRequestFormat(
			XmlElement itemXmlElement,
			IEnumerable<RelationshipTypeInfo> effsExpressionRelationshipTypesInfo)
		{
			var configuratorOrRelationshipInputNode = SelectSingleNodeOrThrowException(
				itemXmlElement,
				SelectNodeVerificationBehavior.AtMostOne,
				FormattableString.Invariant($"*[{LocalNameToUpperCaseXPathFunction} = 'OR'][@*[{LocalNameToUpperCaseXPathFunction} = 'EFFSENABLERESOLUTIONTEMPORARYFLAG'] = '1']"));
			if (configuratorOrRelationshipInputNode == null)
			{
				return false;
			}
			var schemaSet = new XmlSchemaSet();
			string configuratorOrRelationshipInputNodeOuterXml;
			using (var schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResolutionRequestXmlSchemaResourceName))
			using (var schemaStreamReader = new StreamReader(schemaStream))
			{
				var schemaText = schemaStreamReader.ReadToEnd();
				var itemTypePattern = $"^({string.Join("|", effsExpressionRelationshipTypesInfo.Select(relTypeInfo => relTypeInfo.Name))})$";
				using (var schemaTextReader = new StringReader(schemaText.Replace("##EFFS_EXPRESSION_TYPE_PATTERN##", itemTypePattern, StringComparison.Ordinal)))
				using (var reader = XmlReader.Create(schemaTextReader))
				{
					schemaSet.Add(null, reader);
				}
			}
			var regExp = new Regex("EFFSENABLERESOLUTIONTEMPORARYFLAG", RegexOptions.IgnoreCase);
			configuratorOrRelationshipInputNodeOuterXml = configuratorOrRelationshipInputNode.OuterXml;
			// Only the first case-insensitive match of the flag name is rewritten, and the root is
			// renamed to 'or', so requests in any casing validate against one schema spelling.
			configuratorOrRelationshipInputNodeOuterXml = regExp.Replace(configuratorOrRelationshipInputNodeOuterXml, "effsEnableResolutionTemporaryFlag", 1);
			var schemaValidationErrorBuilder = new StringBuilder();
			var document = XDocument.Parse(configuratorOrRelationshipInputNodeOuterXml);
			document.Root.Name = "or";
			// Validation messages are collected rather than thrown one by one, then reported
			// together.
			document.Validate(schemaSet, (sender, args) => schemaValidationErrorBuilder.AppendWindowsLine(args.Message));
			if (schemaValidationErrorBuilder.Length > 0)
			{
				throw new XmlSchemaValidationException($"The required request format for enabling controlled items resolution mode isn't respected:\r\n{schemaValidationErrorBuilder}");
			}
			return true;
		}

		#region Methods for verifying request format

		/// <summary>
		/// Keeps the relationship types of the request's item type whose related type id is in
		/// EffsExpressionPolyItemMorphaeRelatedIds; the result is a lazy filter read by both the
		/// XPath builder and the schema check.
		/// </summary>
		private IEnumerable<RelationshipTypeInfo> GetEffsExpressionRelationshipTypesInfo(XmlElement itemXmlElement)
		{
			var itemTypeInfo = GetItemTypeInfoByNotNullXmlItem(itemXmlElement);
			var relationshipTypesInfo =
				_cacheRelationshipType.GetRelTypesList(itemTypeInfo.Id, false);
			return relationshipTypesInfo.Where(relationshipTypeInfo =>
				EffsExpressionPolyItemMorphaeRelatedIds.Contains(relationshipTypeInfo.RelationshipId));
		}

		/// <summary>
		/// Joins one relative path per type with the XPath union operator, matching a relationship
		/// Item by type name or typeId; no types give an empty string.
		/// </summary>
		private static string GetRelationshipItemNodesXPath(IEnumerable<RelationshipTypeInfo> relationshipTypesInfo)
		{
			var builder = new StringBuilder();
			foreach (var relationshipTypeInfo in relationshipTypesInfo)
			{
				if (builder.Length > 0)
				{
					builder.Append(" | ");
				}
				builder.Append(FormattableString.Invariant($"Relationships/Item[@type='{relationshipTypeInfo.Name}' or @typeId='{relationshipTypeInfo.Id}']"));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Moves the flagged OR node's Relationships element up to the item, then deletes the OR
		/// node with anything else it held; the move must come first or the Relationships would be
		/// removed with it.
		/// </summary>
		internal static void AdjustRequestNodeToRemoveConditionallyRequiredNodes(XmlElement itemXmlElement)
		{
			// effectivity condition doesn't require Configurator support so it is safe to ignore existent Configurator operators other than 'OR'
			var relationshipsInputNode = SelectSingleNodeOrThrowException(
				itemXmlElement,
				SelectNodeVerificationBehavior.ExactlyOne,
				FormattableString.Invariant($"*[{LocalNameToUpperCaseXPathFunction} = 'OR'][@*[{LocalNameToUpperCaseXPathFunction} = 'EFFSENABLERESOLUTIONTEMPORARYFLAG'] = '1']"));
			var originalConditionRelationships = SelectSingleNodeOrThrowException(relationshipsInputNode, SelectNodeVerificationBehavior.ExactlyOne, "Relationships");
			itemXmlElement.AppendChild(originalConditionRelationships);
			relationshipsInputNode.ParentNode.RemoveChild(relationshipsInputNode);
		}

		#endregion

		#region Methods for the modification of the incoming 'get' request before continue processing by the next non-bypass SP handler

		private static void AdjustRootRequestNodeBeforeContinueOnGet(XmlElement itemXmlElement)
		{
			// GetAttribute gives an empty string for a missing attribute, so select 'name' becomes
			// 'name,source_id' and a missing select becomes ',source_id'.
			var inputSelectPropertyValue = itemXmlElement.GetAttribute("select") ?? string.Empty;
			var outputSelectPropertyValue = inputSelectPropertyValue + ",source_id";
			itemXmlElement.SetAttribute("select", outputSelectPropertyValue);
		}

		/// <summary>
		/// Adds id and definition to the relationship's select so result relationships carry the
		/// expression text the resolver parses, sets isCriteria to 0, and removes the given nodes
		/// from the request.
		/// </summary>
		private static void AdjustEffsExpressionRelationshipRequestNodeBeforeContinueOnGet(
			XmlElement itemXmlElement,
			IList<XmlNode> xmlNodesToBeRemoved)
		{
			var inputSelectPropertyValue = itemXmlElement.GetAttribute("select") ?? string.Empty;
			var outputSelectPropertyValue = inputSelectPropertyValue + ",id,definition";
			itemXmlElement.SetAttribute("select", outputSelectPropertyValue);
			itemXmlElement.SetAttribute("isCriteria", "0");
			if (xmlNodesToBeRemoved == null || !xmlNodesToBeRemoved.Any())
			{
				return;
			}
			foreach (var xmlNodeToBeRemoved in xmlNodesToBeRemoved)
			{
				xmlNodeToBeRemoved.ParentNode.RemoveChild(xmlNodeToBeRemoved);
			}
		}

		#endregion

		#region Methods for constructing and resolving the controlled items tree

		/// <summary>
		/// Each Result Item becomes a unit whose regulators are its matching relationship nodes;
		/// with a repeat property the units are linked into a tree, otherwise every unit is a root
		/// with no sub-units.
		/// </summary>
		private static HashSet<ControlledItemUnit> ConstructControlledItemUnitTreeAndGetRoots(
			XmlDocument outDom,
			string effsExpressionRelationshipNodeXPath,
			string getItemRepeatConfigRepeatPropAttributeValue)
		{
			var controlledItemUnits = outDom.SelectSingleNode(ResultNodeXPath)
				.SelectNodes("Item").Cast<XmlNode>()
				.ConvertToControlledItemsUnits(
					controlledItem => controlledItem.SelectNodes(effsExpressionRelationshipNodeXPath).Cast<XmlNode>());
			return !string.IsNullOrEmpty(getItemRepeatConfigRepeatPropAttributeValue)
				? controlledItemUnits.ConstructTreeAndGetRootsBasedOnSourceRelatedRelations(getItemRepeatConfigRepeatPropAttributeValue)
				: new HashSet<ControlledItemUnit>(controlledItemUnits);
		}

		/// <summary>
		/// Walks the tree breadth-first from the roots. A unit counts as resolved when the solver
		/// returns at least one of its expression ids; only then are its sub-units queued, so an
		/// unresolved unit drops its whole subtree unless a sub-unit is reached from another
		/// resolved parent. For example, regulators r1 and r2 with solver result {r2} resolve the
		/// unit, while an empty result drops it.
		/// </summary>
		private HashSet<ControlledItemUnit> GetResolvedControlledItemUnits(
			HashSet<ControlledItemUnit> controlledItemRootUnits,
			Scope scope,
			Dictionary<string, List<ExpressionTerm>> inputDefinitionTermsGroupedByVariableIds)
		{
			var resolvedControlledItemUnits = new HashSet<ControlledItemUnit>();
			// The solver is created once for the scope and disposed after every unit is processed.
			using (var effectivityScopeSolver = _configurator.CreateSolver(scope, true))
			{
				var scopeTermsGroupedByVariableIds = GetTermsFromScopeGroupedByVariableIdsWithCheck(scope);
				var resolvedControlledItemParentUnits = new HashSet<ControlledItemUnit>();
				var unresolvedControlledItemUnits = new Queue<ControlledItemUnit>(controlledItemRootUnits);
				while (unresolvedControlledItemUnits.Count > 0)
				{
					var controlledItemUnit = unresolvedControlledItemUnits.Dequeue();
					// A unit reachable from several parents is evaluated only once.
					if (resolvedControlledItemParentUnits.Contains(controlledItemUnit))
					{
						continue;
					}
					resolvedControlledItemParentUnits.Add(controlledItemUnit);
					// the verification is needed to make sure there are no duplicate expression ids in the expression collection
					var relationshipExpressionsByIdIndex = new Dictionary<string, ExpressionBase>();
					foreach (var regulatorExpressionNode in controlledItemUnit.RegulatorExpressionNodes)
					{
						var regulatorDefinitionNode = regulatorExpressionNode.SelectSingleNode("definition");
						var regulatorDefinitionExpressionText = regulatorDefinitionNode?.InnerText;
						if (string.IsNullOrEmpty(regulatorDefinitionExpressionText))
						{
							// An empty definition discards all expressions of this unit, so it is
							// treated as having none and resolved automatically below.
							relationshipExpressionsByIdIndex.Clear();
							break;
						}
						var regulatorIdAttributeValue = ((XmlElement)regulatorExpressionNode).GetAttribute("id");
						if (relationshipExpressionsByIdIndex.ContainsKey(regulatorIdAttributeValue))
						{
							// For a repeated id only the first expression is kept.
							continue;
						}
						var regulatorDefinitionExpression =
							GetExpressionFromExpressionString(regulatorDefinitionExpressionText);
						if (regulatorDefinitionExpression == null)
						{
							// An unparsable definition, returned as null, is handled like an empty
							// one.
							relationshipExpressionsByIdIndex.Clear();
							break;
						}
						VerifyEligibilityOfEffectivityItemExpressionTerms(regulatorDefinitionExpression);
						relationshipExpressionsByIdIndex.Add(regulatorIdAttributeValue, regulatorDefinitionExpression);
					}

					if (relationshipExpressionsByIdIndex.Keys.Count == 0)
					{
						// we must automatically resolve all the regulated items that can't participate in the effectivity
						// mechanism because their resolution is undefined, e.g. the root conf Item AND no other relationships available
						resolvedControlledItemUnits.Add(controlledItemUnit);
						unresolvedControlledItemUnits.EnqueueRange(controlledItemUnit.SubUnits);
						continue;
					}

					var resolvedEffectivityItemIds = GetResolvedEffectivityItemIds(effectivityScopeSolver, scopeTermsGroupedByVariableIds, inputDefinitionTermsGroupedByVariableIds, relationshipExpressionsByIdIndex);
					if (!resolvedEffectivityItemIds.Intersect(relationshipExpressionsByIdIndex.Keys).Any())
					{
						continue;
					}
					resolvedControlledItemUnits.Add(controlledItemUnit);
					unresolvedControlledItemUnits.EnqueueRange(controlledItemUnit.SubUnits);
				}
			}
			return resolvedControlledItemUnits;
		}

		#endregion
	}
}

/*
 * Works out which candidate items are effective under an effectivity scope and shares the helpers
 * for that work. It reads item type info and single nodes from request XML, builds a Scope by
 * running the builder method cached for a scope id, and parses expression XML. It groups
 * expression terms by the id of their left operand, checking each term's operator and operand
 * types against a per-context mask. For each candidate it joins several parts into one
 * conjunction: the constant intersections of scope terms with condition terms, the condition's
 * plain Constant terms, the candidate's own expression, and the candidate's intersections with the
 * condition. It then asks the solver for any combination and keeps the candidate id when one
 * exists. The only mutable state is a lazily filled set of morphae ids.
 */
using Aras.IOM;
using Aras.Server.Configurator;
using Aras.Server.Core;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Configurator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core.Configurator;

namespace Aras.Server.EffectivityServices
{
    internal class EffectivityServicesGetEffectiveItemsBase
    {
        /// <summary>
        /// Selects how SelectSingleNodeOrThrowException treats a query with no match; under both
        /// values, more than one match is an error.
        /// </summary>
        internal enum SelectNodeVerificationBehavior
        {
            ExactlyOne, // Throws an exception on zero node found or a single one was not found
            AtMostOne // Returns NULL on zero node found, throws an exception only on more than 1 node was found 
        }

        /// <summary>
        /// Item type name used as the type of the scope item handed to the scope resolver, and in
        /// the builder_method error message.
        /// </summary>
        protected const string effsScopeItemTypeName = "effs_scope";
        /// <summary>
        /// Item type name whose MorphaeRelatedIds fill the lazily built set below.
        /// </summary>
        protected const string effsExpressionPolyItemTypeName = "effs_expression";
        private readonly ICacheEffectivityServices _cacheEffectivityServices;
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheMethod _cacheMethod;
        private readonly IScopeResolverModule _scopeResolver;
        private readonly IServerConnection _serverConnection;
        /// <summary>
        /// Null until the property below is first read; from then on that property returns the same
        /// set for the life of the instance.
        /// </summary>
        private HashSet<string> _effsExpressionPolyItemMorphaeRelatedIds;
        protected HashSet<string> EffsExpressionPolyItemMorphaeRelatedIds
        {
            get
            {
                if (_effsExpressionPolyItemMorphaeRelatedIds != null)
                    return _effsExpressionPolyItemMorphaeRelatedIds;

                // The lookup runs at most once per instance. The ids go into a HashSet so that
                // later membership checks need no scan.
                var effsExpressionItemType = _cacheItemType.GetItemType(CriteriaType.Name, effsExpressionPolyItemTypeName);
                _effsExpressionPolyItemMorphaeRelatedIds = new HashSet<string>(effsExpressionItemType.MorphaeRelatedIds);

                return _effsExpressionPolyItemMorphaeRelatedIds;
            }
        }

        /// <summary>
        /// Stores the five services used by the instance methods; the static helpers need none of
        /// them.
        /// </summary>
        internal EffectivityServicesGetEffectiveItemsBase(ICacheEffectivityServices cacheEffectivityServices,
            ICacheItemType cacheItemType,
            ICacheMethod cacheMethod,
            IScopeResolverModule scopeResolver,
            IServerConnection serverConnection)
        {
            _cacheEffectivityServices = cacheEffectivityServices;
            _cacheItemType = cacheItemType;
            _cacheMethod = cacheMethod;
            _scopeResolver = scopeResolver;
            _serverConnection = serverConnection;
        }
        
        /// <summary>
        /// Prefers the element's own typeId attribute. If it is absent, the type name from the type
        /// attribute is turned into an id through the item type cache. For example, an element with
        /// type="Part" and no typeId is resolved through the name "Part". The element must not be
        /// null, because GetAttribute is called on it directly.
        /// </summary>
        protected internal ItemTypeInfo GetItemTypeInfoByNotNullXmlItem(XmlElement itemXmlElement)
        {
            var typeId = itemXmlElement.GetAttribute("typeId");

            if (string.IsNullOrEmpty(typeId))
            {
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so an
                // element without either attribute reaches this lookup with an empty name.
                typeId = _cacheItemType.GetItemTypeId(itemXmlElement.GetAttribute("type"));

                // The (message, innerException) overload is used so that the text becomes the
                // exception message rather than a parameter name.
                if (string.IsNullOrEmpty(typeId))
                    throw new ArgumentNullException("The 'typeId' or 'type' attributes are not defined for the request item", innerException: null);
            }

            return _cacheItemType.GetItemType(CriteriaType.Id, typeId);
        }

        /// <summary>
        /// Runs the XPath relative to the given element and insists on at most one match. A null
        /// element short-circuits to null before the XPath is checked. For example, an XPath that
        /// matches two children throws ArgumentException in either mode, and an XPath that matches
        /// nothing throws under ExactlyOne but returns null under AtMostOne.
        /// </summary>
        protected internal static XmlElement SelectSingleNodeOrThrowException(XmlElement itemXmlElement, SelectNodeVerificationBehavior selectNodeVerificationBehavior, string nodeSelectXPath)
        {
            if (itemXmlElement == null)
                return null;
            if (string.IsNullOrEmpty(nodeSelectXPath))
                throw new ArgumentNullException("nodeSelectXPath");

            XmlNodeList selectedNodeWithChildren = itemXmlElement.SelectNodes(nodeSelectXPath);

            if (selectedNodeWithChildren.Count == 0)
            {
                if (selectNodeVerificationBehavior == SelectNodeVerificationBehavior.ExactlyOne)
                    throw new ArgumentNullException(
                        FormattableString.Invariant($"The required node cannot be found by the following XPath: '{nodeSelectXPath}' at: '{itemXmlElement.OuterXml}'"), innerException: null);

                if (selectNodeVerificationBehavior == SelectNodeVerificationBehavior.AtMostOne)
                    return null;

                // Reached only for a value outside the two defined members, such as an integer
                // cast to the enum.
                throw new NotSupportedException();
            }

            // This condition holds for both defined modes, so in practice any match count other
            // than one is rejected here.
            if ((selectNodeVerificationBehavior == SelectNodeVerificationBehavior.ExactlyOne ||
                 selectNodeVerificationBehavior == SelectNodeVerificationBehavior.AtMostOne) && selectedNodeWithChildren.Count != 1)
                throw new ArgumentException(
                    FormattableString.Invariant($"Not a single node by the following XPath: '{nodeSelectXPath}' at: '{itemXmlElement.OuterXml}'"));

            // The as-cast yields null when the single match is not an element, for example when
            // the XPath selects an attribute or a text node.
            return selectedNodeWithChildren[0] as XmlElement;
        }

        /// <summary>
        /// A missing or empty attribute passes without a check. A present value must equal one of
        /// the permitted values, ignoring case. For example, with permitted values {"and","or"},
        /// "AND" passes and "xor" throws.
        /// </summary>
        protected internal static void VerifyPermittedNodeAttributeValueOrThrowException(XmlElement xmlElement, string attributeName, string[] permittedAttributeValues)
        {
            if (xmlElement == null)
                throw new ArgumentNullException("xmlElement");
            if (permittedAttributeValues == null)
                throw new ArgumentNullException("permittedAttributeValues");

            var xmlElementVerifyingAttributeValue = xmlElement.GetAttribute(attributeName);

            if (!string.IsNullOrEmpty(xmlElementVerifyingAttributeValue) && !permittedAttributeValues.Any(permittedAttributeValue => permittedAttributeValue.Equals(xmlElementVerifyingAttributeValue, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException(
                    FormattableString.Invariant($"The node cannot accept the attribute 'condition=\"{xmlElementVerifyingAttributeValue}\"' in '{xmlElement.OuterXml}'"));
        }

        /// <summary>
        /// Resolves in three steps: scope id to builder method id, through the effectivity cache;
        /// method id to method info, through the method cache; and finally a new scope item whose
        /// action is the method's name. The scope resolver turns that item into a Scope.
        /// </summary>
        protected internal Scope BuildEffectivityScope(string effsScopeId)
        {
            if (string.IsNullOrEmpty(effsScopeId))
                throw new ArgumentNullException("effsScopeId");

            var effsScopeBuilderMethodId = _cacheEffectivityServices.GetEffsScopeBuilderMethodIdByScopeId(effsScopeId);

            // The error message covers both the unset property and the missing scope item, because
            // both reach this point as an empty id.
            if (string.IsNullOrEmpty(effsScopeBuilderMethodId))
                throw new ArgumentNullException(
                    FormattableString.Invariant($"The 'builder_method' property is not set at {effsScopeId} {effsScopeItemTypeName} item or the item doesn't exist"), innerException: null);

            var effsScopeBuilderMethodInfo = _cacheMethod.GetMethodInfo(effsScopeBuilderMethodId);
            Item scopeItem = new Innovator(_serverConnection).newItem(effsScopeItemTypeName, effsScopeBuilderMethodInfo.Name);

            // The item carries the scope's own id, so the builder method can tell which scope to
            // build.
            scopeItem.setID(effsScopeId);

            return _scopeResolver.BuildScope(scopeItem);
        }

        /// <summary>
        /// Requires a non-null scope with no rules. A scope that passes this check gives an empty
        /// dictionary from GetTermsFromScopeGroupedByVariableIdsWithCheck, because that method
        /// reads only rules.
        /// </summary>
        protected internal static void VerifyPermittedScopeContent(Scope scope)
        {
            if (scope == null)
                throw new ArgumentException("Effectivity Services Scope can not be null");
            if (scope.RuleList.Count > 0)
                throw new NotSupportedException("Rules are not supported for Effectivity Services Scope");
        }

        /// <summary>
        /// Returns null both for empty text and for XML whose parsed node has no children, so
        /// callers must treat null as "no expression".
        /// </summary>
        protected internal static ExpressionBase GetExpressionFromExpressionString(string expressionInPlainText)
        {
            if (string.IsNullOrEmpty(expressionInPlainText))
                return null;
            var expressionXmlNode = CfgInternalMethodHelper.GetXmlNodeFromString(expressionInPlainText);

            if (!expressionXmlNode.HasChildNodes)
                return null;

            return ExpressionConverter.Instance.FromXml(expressionXmlNode);
        }

        /// <summary>
        /// Walks every rule definition in the scope and groups its terms by variable id. Each term
        /// is checked to have an Equal, GreaterOrEqual or LessOrEqual operator, a Variable on the
        /// left and a Constant or NamedConstant on the right. Lists for the same variable from
        /// different rules are merged; for example, rule one with v1 = 5 and rule two with v1 &gt;=
        /// 3 give v1: [v1 = 5, v1 &gt;= 3].
        /// </summary>
        protected internal Dictionary<string, List<ExpressionTerm>> GetTermsFromScopeGroupedByVariableIdsWithCheck(Scope scope)
        {
            var resultDictionary = new Dictionary<string, List<ExpressionTerm>>();

            if (scope?.RuleList == null || !scope.RuleList.Any())
                return resultDictionary;

            var supportedTermOperatorsForRuleDefinitionExpr = TermOperator.Equal | TermOperator.GreaterOrEqual | TermOperator.LessOrEqual;
            var supportedTermOperandLeftForRuleDefinitionExpr = TermOperandType.Variable;
            var supportedTermOperandRightForRuleDefinitionExpr = TermOperandType.Constant | TermOperandType.NamedConstant;

            foreach (var rule in scope.RuleList)
            {
                var ruleDefinitionExpr = rule.Definition;
                var termsGroupedByVariableIds = GetTermsFromExpressionGroupedByVariableIds(ruleDefinitionExpr);

                foreach (var variableIdAndTerms in termsGroupedByVariableIds)
                {
                    var variableId = variableIdAndTerms.Key;
                    var terms = variableIdAndTerms.Value;

                    terms.ForEach(term =>
                        VerifyTermForAcceptableOperatorAndOperandsAndThrowException(term, supportedTermOperatorsForRuleDefinitionExpr, supportedTermOperandLeftForRuleDefinitionExpr, supportedTermOperandRightForRuleDefinitionExpr));

                    // Merging rather than overwriting keeps terms from earlier rules when a later
                    // rule uses the same variable.
                    if (resultDictionary.ContainsKey(variableId))
                    {
                        resultDictionary[variableId].AddRange(terms);
                    }
                    else
                    {
                        resultDictionary.Add(variableId, terms);
                    }
                }
            }

            return resultDictionary;
        }

        /// <summary>
        /// Stricter than the scope check: input terms may use only Equal. A null expression yields
        /// an empty dictionary and skips the structural check.
        /// </summary>
        protected internal Dictionary<string, List<ExpressionTerm>> GetTermsFromInputDefinitionExpressionGroupedByVariableIdsWithCheck(ExpressionBase inputDefinitionExpression)
        {
            var resultDictionary = GetTermsFromExpressionGroupedByVariableIds(inputDefinitionExpression);

            var supportedTermOperatorsForInputDefinitionExpr = TermOperator.Equal;
            var supportedTermOperandLeftForInputDefinitionExpr = TermOperandType.Variable;
            var supportedTermOperandRightForInputDefinitionExpr = TermOperandType.Constant | TermOperandType.NamedConstant;

            foreach (var term in resultDictionary.Values.SelectMany(terms => terms))
            {
                VerifyTermForAcceptableOperatorAndOperandsAndThrowException(term,
                    supportedTermOperatorsForInputDefinitionExpr, supportedTermOperandLeftForInputDefinitionExpr,
                    supportedTermOperandRightForInputDefinitionExpr);
            }

            // Every direct child must be a term. For example, a conjunction that holds v1 = a and
            // a nested disjunction is rejected here.
            if (inputDefinitionExpression != null && inputDefinitionExpression.InnerExpressions.Any(expr => !(expr.ExpressionType == ExpressionType.Term)))
                throw new NotSupportedException(FormattableString.Invariant($"Only terms expression type is supported. The expression causes error is: '{ExpressionConverter.Instance.ToXml(inputDefinitionExpression).OuterXml}'"));

            return resultDictionary;
        }

        /// <summary>
        /// A null expression, or a non-term with no children, gives an empty result. A lone term
        /// becomes a one-element list; a logical expression contributes its InnerTerms. Each term
        /// is keyed by its left operand's id. The method is virtual, so callers in this class may
        /// get a subclass's grouping.
        /// </summary>
        protected internal virtual Dictionary<string, List<ExpressionTerm>> GetTermsFromExpressionGroupedByVariableIds(ExpressionBase expression)
        {
            var result = new Dictionary<string, List<ExpressionTerm>>();

            if (expression == null || (expression.ExpressionType != ExpressionType.Term && !expression.InnerExpressions.Any()))
                return result;

            var terms = expression.ExpressionType == ExpressionType.Term
                ? new List<ExpressionTerm> { expression as ExpressionTerm }
                : (expression as ExpressionLogical).InnerTerms;

            foreach (var term in terms)
            {
                 var variableId = term.OperandLeft.GetId();

                 result.AddToList(variableId, term);
            }
            return result;
        }

        /// <summary>
        /// Applies the same operator and operand masks as the scope-rule check, but without
        /// grouping. The expression must not be null, because its type is read directly.
        /// </summary>
        protected internal static void VerifyEligibilityOfEffectivityItemExpressionTerms(ExpressionBase effectivityExpression)
        {
            var supportedTermOperator = TermOperator.Equal | TermOperator.GreaterOrEqual | TermOperator.LessOrEqual;
            var supportedTermLeftType = TermOperandType.Variable;
            var supportedTermRightType = TermOperandType.Constant | TermOperandType.NamedConstant;
            List<ExpressionTerm> terms;

            // A single term is wrapped in a list so that both shapes share the loop below.
            if (effectivityExpression.ExpressionType == ExpressionType.Term)
            {
                terms = new List<ExpressionTerm>();
                terms.Add(effectivityExpression as ExpressionTerm);
            }
            else
            {
                terms = (effectivityExpression as ExpressionLogical).InnerTerms;
            }

            foreach (var term in terms)
            {
                VerifyTermForAcceptableOperatorAndOperandsAndThrowException(term, supportedTermOperator, supportedTermLeftType, supportedTermRightType);
            }
        }

        /// <summary>
        /// Each check treats the supported value as a bit mask: (mask &amp; actual) == actual holds
        /// only when every bit of the actual value is inside the mask. For example, with mask
        /// Equal|GreaterOrEqual|LessOrEqual, a LessOrEqual operator passes and an operator outside
        /// the mask throws. A null term passes silently.
        /// </summary>
        protected internal static void VerifyTermForAcceptableOperatorAndOperandsAndThrowException(ExpressionTerm term,
           TermOperator supportedTermOperators, TermOperandType supportedOperandLeftTypes, TermOperandType supportedOperandRightTypes)
        {
            if (term == null)
                return;

            var termOperator = term.Operator;
            if ((supportedTermOperators & termOperator) != termOperator)
                throw new NotSupportedException(
                    FormattableString.Invariant($"{termOperator} term operator isn't supported. The expression causes error is: '{ExpressionConverter.Instance.ToXml(term).OuterXml}'"));

            var termOperandLeftType = term.OperandLeft.OperandType;
            if ((supportedOperandLeftTypes & termOperandLeftType) != termOperandLeftType)
                throw new NotSupportedException(
                    FormattableString.Invariant($"{termOperandLeftType} term's left operand type isn't supported. The expression causes error is: '{ExpressionConverter.Instance.ToXml(term).OuterXml}'"));

            var termOperandRightType = term.OperandRight.OperandType;
            if ((supportedOperandRightTypes & termOperandRightType) != termOperandRightType)
                throw new NotSupportedException(
                    FormattableString.Invariant($"{termOperandRightType} term's right operand type isn't supported. The expression causes error is: '{ExpressionConverter.Instance.ToXml(term).OuterXml}'"));
        }

        /// <summary>
        /// An iterator, so nothing here runs until enumeration; even the leftTermSet null check
        /// fires on first enumeration, not at the call. An empty or missing right set passes the
        /// left terms through. Otherwise it yields one result per left and right pair: the left
        /// term, or its negation.
        /// </summary>
        protected internal static IEnumerable<ExpressionBase> ComputeConstantTermsIntersecting(IEnumerable<ExpressionTerm> leftTermSet, IEnumerable<ExpressionTerm> rightTermSet)
        {
            if (leftTermSet == null)
                throw new ArgumentNullException("leftTermSet");

            // Just return terms if rightTermSet is not defined or empty
            if (rightTermSet == null || !rightTermSet.Any())
            {
                // return left items if right is empty
                foreach (var term in leftTermSet)
                    yield return term;
                yield break;
            }

            foreach (var leftTem in leftTermSet)
            {
                // The data type comes from the runtime type of the left term's constant. The right
                // term's value is cast to that same type, so the two sides must hold matching
                // value types.
                var leftTermRightOperandType = leftTem.OperandRight.GetValue().GetType();

                if (!ExpressionConverter.TypeTranslator.TryGetValue(leftTermRightOperandType, out var leftTermRightOperandDataType))
                    throw new NotSupportedException(
                        FormattableString.Invariant($"'{leftTermRightOperandType.FullName}' constant data type isn't supported for computing constants intersecting"));

                foreach (var rightTem in rightTermSet)
                {
                    bool computeConstantsIntersecting;
                    // The left term's operator is applied with the right term's value as the
                    // compared value and the left term's value as the bound; the right term's own
                    // operator is ignored. For example, left v >= 10 and right v = 12 give 12 >=
                    // 10, which is true, so the left term is kept. Right v = 5 gives 5 >= 10,
                    // which is false, so the left term is negated.
                    if (leftTermRightOperandDataType == DataType.Integer)
                    {
                        computeConstantsIntersecting = ComputeConstantsIntersecting(leftTem.Operator,
                            (int)rightTem.OperandRight.GetValue(), (int)leftTem.OperandRight.GetValue());
                    }
                    else if (leftTermRightOperandDataType == DataType.String)
                    {
                        computeConstantsIntersecting = ComputeConstantsIntersecting(leftTem.Operator,
                            (string)rightTem.OperandRight.GetValue(), (string)leftTem.OperandRight.GetValue());
                    }
                    else if (leftTermRightOperandDataType == DataType.Date)
                    {
                        computeConstantsIntersecting = ComputeConstantsIntersecting(leftTem.Operator,
                            (DateTime)rightTem.OperandRight.GetValue(), (DateTime)leftTem.OperandRight.GetValue());
                    }
                    else
                    {
                        throw new NotSupportedException(
                            FormattableString.Invariant($"'{leftTermRightOperandDataType}' constant data type isn't supported for computing constants intersecting"));
                    }

                    // A left term can appear several times, once per right term, and can appear
                    // both plain and negated when the right values differ.
                    if (computeConstantsIntersecting)
                        yield return leftTem; // Return the left term if the constants are intersected
                    else
                        yield return new ExpressionLogical(ExpressionType.Negation)
                        {
                            InnerExpressions =
                            {
                                leftTem
                            }
                        }; // Add negative inner term if the constants are not intersected
                }
            }
        }

        /// <summary>
        /// Tests whether the value left satisfies the operator against the bound right. For
        /// example, (GreaterOrEqual, 7, 3) is true and (LessOrEqual, 7, 3) is false.
        /// </summary>
        protected internal static bool ComputeConstantsIntersecting(TermOperator @operator, int left, int right)
        {
            bool computeConstantsIntersecting;
            if (@operator == TermOperator.Equal)
            {
                computeConstantsIntersecting = left == right;
            }
            else if (@operator == TermOperator.GreaterOrEqual)
            {
                computeConstantsIntersecting = left >= right;
            }
            else if (@operator == TermOperator.LessOrEqual)
            {
                computeConstantsIntersecting = left <= right;
            }
            else
            {
                throw new NotSupportedException(
                    FormattableString.Invariant(
                        $"{@operator} term operator isn't supported for computing constants intersecting"));
            }

            return computeConstantsIntersecting;
        }

        /// <summary>
        /// Same rules as the integer overload. DateTime operators compare ticks only, so two values
        /// that differ only in Kind count as equal.
        /// </summary>
        protected internal static bool ComputeConstantsIntersecting(TermOperator @operator, DateTime left, DateTime right)
        {
            bool computeConstantsIntersecting;
            if (@operator == TermOperator.Equal)
            {
                computeConstantsIntersecting = left == right;
            }
            else if (@operator == TermOperator.GreaterOrEqual)
            {
                computeConstantsIntersecting = left >= right;
            }
            else if (@operator == TermOperator.LessOrEqual)
            {
                computeConstantsIntersecting = left <= right;
            }
            else
            {
                throw new NotSupportedException(
                    FormattableString.Invariant($"{@operator} term operator isn't supported for computing constants intersecting"));
            }

            return computeConstantsIntersecting;
        }

        /// <summary>
        /// Strings support only Equal, compared ordinally and case-sensitively, so "Red" and "red"
        /// do not intersect.
        /// </summary>
        protected internal static bool ComputeConstantsIntersecting(TermOperator @operator, string left, string right)
        {
            bool computeConstantsIntersecting;
            if (@operator == TermOperator.Equal)
            {
                computeConstantsIntersecting = left.Equals(right, StringComparison.Ordinal);
            }
            else
            {
                throw new NotSupportedException(
                    FormattableString.Invariant(
                        $"{@operator} term operator isn't supported for computing constants intersecting"));
            }

            return computeConstantsIntersecting;
        }

        /// <summary>
        /// Keeps each candidate id whose combined expression has at least one solver combination.
        /// An empty candidate dictionary returns an empty set at once. A null candidate expression
        /// throws partway through the loop, and the ids gathered before it are discarded with the
        /// set.
        /// </summary>
        protected internal HashSet<string> GetResolvedEffectivityItemIds(IScopeSolver solver,
            Dictionary<string, List<ExpressionTerm>> scopeTermsGroupedByVariableIds,
            Dictionary<string, List<ExpressionTerm>> effConditionTermsGroupedByVariableIds,
            Dictionary<string, ExpressionBase> potentialEffectiveItemsToBeResolved)
        {
            if (solver == null)
                throw new ArgumentNullException("solver");
            if (potentialEffectiveItemsToBeResolved == null)
                throw new ArgumentNullException("potentialEffectiveItemsToBeResolved");

            var resolvedEffectivityItemIds = new HashSet<string>();

            if (!potentialEffectiveItemsToBeResolved.Keys.Any())
                return resolvedEffectivityItemIds;

            // Get only one variable to get at least one inner term.
            var scopeVariables = solver.Scope.VariableList;
            // Only whether the result is empty is used below, so one variable is enough to ask the
            // solver. When the scope has no variables, null is passed.
            var oneScopeVariable = scopeVariables.Count > 0 ? new List<Variable>() { scopeVariables.First() } : null;

            // Does not depend on the candidate, so it is computed once, before the loop.
            var scopeAndEffTermsConstantIntersectedLogicalExpression = GetComputedConstantTermsInSingleExpression(scopeTermsGroupedByVariableIds, effConditionTermsGroupedByVariableIds);

            foreach (var idAndExpression in potentialEffectiveItemsToBeResolved)
            {
                var effectiveItemId = idAndExpression.Key;
                var potentialEffectiveItemRelationshipExpression = idAndExpression.Value;

                if (potentialEffectiveItemRelationshipExpression == null)
                    throw new ArgumentNullException(FormattableString.Invariant($"'{effectiveItemId}' key of the '{"potentialEffectiveItemsToBeResolved"}' incoming dictionary has a null value"), innerException: null);


                // A fresh conjunction for each candidate keeps terms from one candidate out of the
                // next.
                var supplementedExpressionInputDefinition = new ExpressionLogical(ExpressionType.Conjunction);

                // Add computed tem intersecting
                if (scopeAndEffTermsConstantIntersectedLogicalExpression != null && scopeAndEffTermsConstantIntersectedLogicalExpression.InnerExpressions.Any())
                    supplementedExpressionInputDefinition.InnerExpressions.Add(scopeAndEffTermsConstantIntersectedLogicalExpression);

                // Add target options (e.g. ItemNumber='myitemnumber' - mandatory terms)
                if (effConditionTermsGroupedByVariableIds != null)
                {
                    // We use only Constants here because it is a target option context
                    supplementedExpressionInputDefinition.InnerExpressions.AddRange(effConditionTermsGroupedByVariableIds.SelectMany(selector => selector.Value).Where(term => term.OperandRight.OperandType == TermOperandType.Constant));
                }

                // The candidate's own relationship expression is always part of the conjunction,
                // even when no other parts are added.
                supplementedExpressionInputDefinition.InnerExpressions.Add(potentialEffectiveItemRelationshipExpression);

                var potentialNodeTermsGroupedByVariableIds = GetTermsFromExpressionGroupedByVariableIds(potentialEffectiveItemRelationshipExpression);

                // Intersects the candidate's NamedConstant terms with the condition's
                // NamedConstant terms. The condition's Constant terms were added directly above.
                var potentialNodeConstantIntersectedLogicalExpression = GetComputedConstantTermsInSingleExpression(potentialNodeTermsGroupedByVariableIds, effConditionTermsGroupedByVariableIds);
                if (potentialNodeConstantIntersectedLogicalExpression != null && potentialNodeConstantIntersectedLogicalExpression.InnerExpressions.Any())
                    supplementedExpressionInputDefinition.InnerExpressions.Add(potentialNodeConstantIntersectedLogicalExpression);

                // Find all combinations
                if (solver.FindAllCombinations(oneScopeVariable, supplementedExpressionInputDefinition).Any())
                    resolvedEffectivityItemIds.Add(effectiveItemId);
            }

            return resolvedEffectivityItemIds;
        }

        /// <summary>
        /// Returns null when either side is null or empty. Otherwise it builds a conjunction over
        /// only the variable ids present on both sides, using only terms whose right operand is a
        /// NamedConstant. For example, left {v1} and right {v1, v2} contribute v1 alone. The result
        /// can be an empty conjunction, which callers skip by checking InnerExpressions.Any().
        /// </summary>
        protected internal virtual ExpressionLogical GetComputedConstantTermsInSingleExpression(Dictionary<string, List<ExpressionTerm>> leftSet, Dictionary<string, List<ExpressionTerm>> rightSet)
        {
            ExpressionLogical result = null;

            if (leftSet != null && leftSet.Keys.Any() && rightSet != null && rightSet.Keys.Any())
            {
                result = new ExpressionLogical(ExpressionType.Conjunction);

                foreach (var variableId in leftSet.Keys)
                {
                    if (rightSet.ContainsKey(variableId))
                    {
                        // When the right side has no NamedConstant terms for this variable,
                        // ComputeConstantTermsIntersecting passes the left terms through
                        // unchanged.
                        var leftTermSet = leftSet[variableId].Where(term => term.OperandRight.OperandType == TermOperandType.NamedConstant);
                        var rightTermSet = rightSet[variableId].Where(term => term.OperandRight.OperandType == TermOperandType.NamedConstant);

                        result.InnerExpressions.AddRange(ComputeConstantTermsIntersecting(leftTermSet, rightTermSet));
                    }
                }
            }

            return result;
        }
    }
}

/*
 * Turns a boolean expression tree into clause lists for conjunctive normal form, adding fresh
 * terms where a nested AND would otherwise have to be multiplied out. GetClauses runs three stages
 * in order. First it rewrites implications, macro operators and negations so that only AND, OR,
 * terms and NOT directly over a term remain. Then it replaces nested AND/OR groups of literals
 * with new terms, and finally it walks the resulting top-level AND, emitting one clause per OR,
 * term or negated term. The first two stages append side clauses to a shared conjunction field,
 * and a shared set of service terms later decides which emitted literals are flagged as service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    /// <summary>
    /// Converts boolean expression to CNF form using Tseytin transformation.
    /// </summary>
    internal class ExpressionToCnfTseytinConverter : ToCnfConverter
    {
        /// <summary>
        /// Top-level AND that gathers every clause source: side clauses added during transformation
        /// and replacement, then the main expression, which GetClauses appends last.
        /// </summary>
        private ExpressionBase _clauseExpressionSystem;
        /// <summary>
        /// Fresh terms whose literals are flagged as service literals in the output; filled by
        /// leaf-AND replacement and by the single-term AT_MOST_ONE case.
        /// </summary>
        private HashSet<ExpressionTerm> _serviceComplementaryTerms;
        /// <summary>
        /// Maps each placeholder term that stands for a leaf OR back to that OR, so that the
        /// enclosing leaf AND can inline the OR's literals into its clauses.
        /// </summary>
        private Dictionary<ExpressionTerm, ExpressionBase> _originalDisjunctionByReplacementTerm;


        internal ExpressionToCnfTseytinConverter(ExpressionBase expression) : base(expression)
        {
        }


        #region Public methods

        /// <summary>
        /// The fields are reset first because the transform stages write side clauses and service
        /// terms into them. The returned sequence is lazy and checks literals against the service
        /// set field at enumeration time, so enumerate it before calling GetClauses again on the
        /// same instance.
        /// </summary>
        public override IEnumerable<List<ClauseLiteral>> GetClauses()
        {
            _clauseExpressionSystem = new ExpressionLogical(ExpressionType.Conjunction);
            _serviceComplementaryTerms = new HashSet<ExpressionTerm>();
            _originalDisjunctionByReplacementTerm = new Dictionary<ExpressionTerm, ExpressionBase>();

            // Must run before replacement, because leaf detection expects negations to sit
            // directly on terms and same-kind AND/OR nodes to be merged.
            var expressionPrimitive = TransformToPrimitiveBooleanOperatorsExpression(expression);
            var systemExpression = ReplaceLeafConjunctionsAndDisjunctionsRecursively(expressionPrimitive);
            // Added after both stages so the side clauses come first; for example, A OR (B AND C)
            // yields (S' OR B), (S' OR C), then (A OR S).
            _clauseExpressionSystem.InnerExpressions.Add(systemExpression);

            return GetClausesFromExpression(_clauseExpressionSystem);
        }

        #endregion


        #region Generating clauses from expression

        /// <summary>
        /// Get clause from Expression, which must contain only discjunctions, only conjunctions, single term or term negation.
        /// </summary>
        /// <param name="simplifiedExpression">Expression in simplified form.</param>
        private IEnumerable<List<ClauseLiteral>> GetClausesFromExpression(ExpressionBase simplifiedExpression)
        {
            // Nested ANDs are walked recursively, and each term, negated term or OR of these
            // becomes one clause; an AND with no children yields no clause, so a TRUE adds
            // nothing.
            switch (simplifiedExpression.ExpressionType)
            {
                case ExpressionType.Term:
                case ExpressionType.Negation:
                    var singleExpressionClauseLiterals = new List<ClauseLiteral>();
                    AddClauseLiteral(simplifiedExpression, singleExpressionClauseLiterals);

                    yield return singleExpressionClauseLiterals;
                    yield break;

                // Nested ANDs, such as the main expression inside the system AND, are flattened
                // into one clause stream.
                case ExpressionType.Conjunction:
                    foreach (var wrapper in simplifiedExpression.InnerExpressions)
                    {
                        foreach (var cnfArr in GetClausesFromExpression(wrapper))
                        {
                            yield return cnfArr;
                        }
                    }
                    yield break;

                case ExpressionType.Disjunction:
                    var innerExpressions = simplifiedExpression.InnerExpressions;
                    // An empty OR is FALSE and yields an empty clause, which no assignment satisfies.
                    if (innerExpressions.Count == 0)
                    {
                        yield return new List<ClauseLiteral>();
                        yield break;
                    }

                    var disjunctionClauseLiterals = new List<ClauseLiteral>();
                    // Children are expected to be terms or negated terms by this stage;
                    // AddClauseLiteral adds nothing for any other kind.
                    foreach (var innerExpression in innerExpressions)
                    {
                        AddClauseLiteral(innerExpression, disjunctionClauseLiterals);
                    }
                    yield return disjunctionClauseLiterals;
                    yield break;
            }
        }

        #endregion


        #region Transformations expression to primitive boolean operators

        /// <summary>
        /// Transforms the <paramref name="expression"/> into an expression containing only the following operators: AND, OR, NOT and TERM. <br/>
        /// This process will lead to the elimination of the IMPLICATION, EXACTLY_ONE, AT_MOST_ONE and AT_LEAST_ONE operators as well as their analogues with empty input expressions (TRUE and FALSE).
        /// </summary>
        /// <remarks>
        /// The result of the transformation contains the minimum number of expression levels necessary to eliminate all operators except AND, OR, NOT and TERM.
        /// For example for expression: "EXACTLY_ONE(A1, A2, A3)" method return expression: "((A1' OR A2') AND (A1' OR A3') AND (A2' OR A3') AND (A1 OR A2 OR A3))".
        /// </remarks> 
        private ExpressionBase TransformToPrimitiveBooleanOperatorsExpression(ExpressionBase expression)
        {
            switch (expression.ExpressionType)
            {
                case ExpressionType.Term:
                    return expression;

                // A → B becomes (NOT A) OR B, which is transformed again so that the NOT over A
                // gets pushed down.
                case ExpressionType.Implication:
                    var conjunctionRepresentingImplication = TransformImplication(expression);
                    return TransformToPrimitiveBooleanOperatorsExpression(conjunctionRepresentingImplication);

                case ExpressionType.Negation:
                    var negation = TransformNegation(expression);
                    // TransformNegation returns the same object only for NOT over a term, and this
                    // reference check ends the recursion; any rewritten result is transformed
                    // again.
                    if (expression == negation)
                    {
                        return negation;
                    }
                    return TransformToPrimitiveBooleanOperatorsExpression(negation);

                // Macro results are not transformed again, and only the direct term children of
                // the macro are used.
                case ExpressionType.ExactlyOne:
                case ExpressionType.AtMostOne:
                case ExpressionType.AtLeastOne:
                    return TransformMacroOperator(expression);

                // Children of the same kind are merged, so A AND (B AND C) becomes one AND over A,
                // B and C, and an empty child of the same kind disappears.
                case ExpressionType.Conjunction:
                case ExpressionType.Disjunction:
                    ExpressionBase tempExpression;
                    var transformedExpression = new ExpressionLogical(expression.ExpressionType);
                    foreach (var innerExpression in expression.InnerExpressions)
                    {
                        tempExpression = TransformToPrimitiveBooleanOperatorsExpression(innerExpression);

                        if (tempExpression.ExpressionType == transformedExpression.ExpressionType)
                        {
                            transformedExpression.InnerExpressions.AddRange(tempExpression.InnerExpressions);
                            continue;
                        }

                        // A non-term with no children is here the other operator: an empty OR
                        // (FALSE) in an AND or an empty AND (TRUE) in an OR, which decides it.
                        if (tempExpression.ExpressionType != ExpressionType.Term && tempExpression.InnerExpressions.Count == 0) // TRUE / FALSE
                        {
                            return tempExpression;
                        }

                        transformedExpression.InnerExpressions.Add(tempExpression);
                    }

                    // With one child left, that child is returned on its own; for example, A OR
                    // FALSE becomes A once the empty OR merges away.
                    if (transformedExpression.InnerExpressions.Count == 1)
                    {
                        return transformedExpression.InnerExpressions[0];   // Redundant AND/OR 
                    }

                    // With no children this stays an empty AND (TRUE) or an empty OR (FALSE).
                    return transformedExpression;

                default:
                    throw new ArgumentOutOfRangeException(expression.ExpressionType.ToString());
            }
        }

        /// <summary>
        /// Transform macro operator (EXACTLY_ONE, AT_LEAST_ONE or AT_MOST_ONE) into expression with primitive operators NOT, AND, OR.
        /// <br/>
        /// Expression may have terms, NOT, AND or OR expressions as inner expressions but not with macro operators.
        /// </summary>
        private ExpressionBase TransformMacroOperator(ExpressionBase macroOperatorExpression)
        {
            ExpressionBase transformedExpression;
            switch (macroOperatorExpression.ExpressionType)
            {
                case ExpressionType.AtLeastOne:
                    transformedExpression = TransformMacroOperatorAtLeastOne(macroOperatorExpression);
                    break;

                case ExpressionType.AtMostOne:
                    transformedExpression = TransformMacroOperatorAtMostOne(macroOperatorExpression);
                    break;

                case ExpressionType.ExactlyOne:
                    transformedExpression = TransformMacroOperatorExactlyOne(macroOperatorExpression);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(macroOperatorExpression.ExpressionType.ToString());
            }

            return transformedExpression;
        }

        /// <summary>
        /// Uses the distinct direct term children. One term returns that term, no terms give an
        /// empty OR (FALSE), and more terms give an OR of them.
        /// </summary>
        private static ExpressionBase TransformMacroOperatorAtLeastOne(ExpressionBase atLeastOneExpression)
        {
            var discjunctionTerms = GetDistinctDirectChildTerms(atLeastOneExpression).ToList();
            if (discjunctionTerms.Count == 1)
            {
                return discjunctionTerms[0];
            }

            var transformedExpression = new ExpressionLogical(ExpressionType.Disjunction);
            transformedExpression.InnerExpressions.AddRange(discjunctionTerms);

            return transformedExpression;
        }

        /// <summary>
        /// Term selection is the same as for AT_LEAST_ONE, and a single term is returned as is. For
        /// n terms the result has n(n-1)/2 pairwise clauses plus one OR; for example, 3 terms give
        /// 4 clauses.
        /// </summary>
        private static ExpressionBase TransformMacroOperatorExactlyOne(ExpressionBase exactlyOneExpression)
        {
            var atMostOneTerms = GetDistinctDirectChildTerms(exactlyOneExpression).ToList();
            if (atMostOneTerms.Count == 1)
            {
                return atMostOneTerms[0];
            }

            var atMostOneTransformExpression = GetConjunctionRepresentingMacroOperatorAtMostOne(atMostOneTerms);

            // Adds the at-least-one OR, so with terms A, B the result is (A' OR B') AND (A OR B).
            // With no terms the OR is empty, so the result is FALSE.
            if (atMostOneTerms.Count != 1)
            {
                var transformedExpression = new ExpressionLogical(ExpressionType.Disjunction);
                transformedExpression.InnerExpressions.AddRange(atMostOneTerms);

                atMostOneTransformExpression.InnerExpressions.Add(transformedExpression);
            }
            return atMostOneTransformExpression;
        }

        /// <summary>
        /// A single term always satisfies at-most-one, so the result is TRUE, expressed as a new
        /// service term S that is also added to the system as a unit clause. A term is used rather
        /// than an empty AND so that NOT(AT_MOST_ONE(A)) reduces to the literal S', which is then
        /// FALSE. With no terms the pair conjunction is empty, which means TRUE.
        /// </summary>
        private ExpressionBase TransformMacroOperatorAtMostOne(ExpressionBase atMostOneExpression)
        {
            var atMopstOneTerms = GetDistinctDirectChildTerms(atMostOneExpression).ToList();
            if (atMopstOneTerms.Count == 1)
            {
                var serviceLeafSet = CreateServiceComplementaryTerm();
                _clauseExpressionSystem.InnerExpressions.Add(serviceLeafSet);

                return serviceLeafSet;
            }

            var atMostOneTransformExpression = GetConjunctionRepresentingMacroOperatorAtMostOne(atMopstOneTerms);

            // Two terms give a single pair clause, which is returned without its wrapping AND.
            if (atMostOneTransformExpression.InnerExpressions.Count == 1)
            {
                return atMostOneTransformExpression.InnerExpressions[0];
            }

            return atMostOneTransformExpression;
        }

        /// <summary>
        /// Creates conjunction of expressions from list of clauses of type (!term1 OR !term2). Combined pairwise.
        /// </summary>
        /// <remarks>
        /// Used for macro operator AT_MOST_ONE/EXACTLY_ONE. Result can contain a conjunction with a single clause. This case must be taken into account when using the method.
        /// </remarks>
        private static ExpressionBase GetConjunctionRepresentingMacroOperatorAtMostOne(IList<ExpressionBase> terms)
        {
            // Each pair x<y gets (x' OR y'), which forbids both being true. Four terms give 6
            // clauses, while one term or no terms give an empty AND.
            var atMostOneResultExpression = new ExpressionLogical(ExpressionType.Conjunction);
            for (var x = 0; x < terms.Count - 1; x++)
            {
                for (var y = x + 1; y < terms.Count; y++)
                {
                    var discjunction = new ExpressionLogical(ExpressionType.Disjunction);
                    discjunction.InnerExpressions.Add(CreateExpressionNegation(terms[x]));
                    discjunction.InnerExpressions.Add(CreateExpressionNegation(terms[y]));

                    atMostOneResultExpression.InnerExpressions.Add(discjunction);
                }
            }

            return atMostOneResultExpression;
        }

        private static IEnumerable<ExpressionBase> GetDistinctDirectChildTerms(ExpressionBase expression)
        {
            // Non-term children are skipped, and Distinct drops repeats under the terms' equality,
            // so the same term listed twice counts once.
            return expression.InnerExpressions.Where(x => x.ExpressionType == ExpressionType.Term).Distinct();
        }

        /// <summary>
        /// Requires exactly two children, antecedent first; the NOT placed over the antecedent is
        /// left for the caller to push down.
        /// </summary>
        private static ExpressionBase TransformImplication(ExpressionBase implication)
        {
            if (implication.InnerExpressions.Count != 2)
            {
                throw new ArgumentException("IMPLICATION expression must have two inner expressions");
            }

            var negation = CreateExpressionNegation(implication.InnerExpressions[0]);

            var transformedExpression = new ExpressionLogical(ExpressionType.Disjunction);
            transformedExpression.InnerExpressions.Add(negation);
            transformedExpression.InnerExpressions.Add(implication.InnerExpressions[1]);

            return transformedExpression;
        }

        /// <summary>
        /// Pushes one NOT a single step down. The flag is set only when recursing into a NOT that
        /// sits under another NOT; the inner child is then returned, so NOT NOT X gives X.
        /// </summary>
        private ExpressionBase TransformNegation(ExpressionBase expression, bool isInnerNegationOfParentNegation = false)
        {
            if (expression.InnerExpressions.Count != 1)
            {
                throw new ArgumentException("NOT expression must have one inner expression");
            }

            var innerExpression = expression.InnerExpressions[0];

            if (isInnerNegationOfParentNegation)
            {
                return innerExpression;
            }

            switch (innerExpression.ExpressionType)
            {
                case ExpressionType.Term:
                    return expression;

                case ExpressionType.Negation:
                    return TransformNegation(innerExpression, true);

                case ExpressionType.Conjunction:
                    // De Morgan: NOT (A AND B) becomes (NOT A) OR (NOT B), and the new NOTs are
                    // pushed further when the caller transforms the result.
                    return GetTransformedNegationExpression(ExpressionType.Disjunction, innerExpression.InnerExpressions);

                case ExpressionType.Disjunction:
                    return GetTransformedNegationExpression(ExpressionType.Conjunction, innerExpression.InnerExpressions);

                case ExpressionType.Implication:
                case ExpressionType.ExactlyOne:
                case ExpressionType.AtLeastOne:
                case ExpressionType.AtMostOne:
                    // The operator is expanded first, and the expansion is then negated and pushed
                    // down again. Expanding an AT_MOST_ONE can already add a service term and a
                    // unit clause to the system.
                    var negationInnerConvertedExpression = CreateExpressionNegation(innerExpression.ExpressionType == ExpressionType.Implication
                                    ? TransformImplication(innerExpression)
                                    : TransformMacroOperator(innerExpression));
                    return TransformNegation(negationInnerConvertedExpression);

                default:
                    throw new ArgumentOutOfRangeException(innerExpression.ExpressionType.ToString());
            }
        }

        private static ExpressionBase GetTransformedNegationExpression(ExpressionType expressionOperator, IList<ExpressionBase> innerExpressions)
        {
            var expressionResult = new ExpressionLogical(expressionOperator);
            foreach (var innerExpression in innerExpressions)
            {
                var innerExpressionNegation = CreateExpressionNegation(innerExpression);
                expressionResult.InnerExpressions.Add(innerExpressionNegation);
            }

            return expressionResult;
        }

        #endregion


        #region Replacing leaves with conjunctions and disjunctions in the source expression: Subexpression1 AND (Subexpression1 OR ( Subexpression2 AND Subexpression3 ))

        /// <summary>
        /// Walks AND/OR nodes depth first and writes each replacement back into the child list. A
        /// leaf AND below the top level becomes a service term, while a leaf OR becomes a
        /// placeholder only from level 2 on, because at level 1 it is already a clause of the top
        /// AND. The node at level 0 is never replaced.
        /// </summary>
        private ExpressionBase ReplaceLeafConjunctionsAndDisjunctionsRecursively(ExpressionBase expression, int expressionNestingLevel = 0)
        {
            if (expression.ExpressionType == ExpressionType.Conjunction || expression.ExpressionType == ExpressionType.Disjunction)
            {
                var expressionNestedLevel = expressionNestingLevel + 1;
                for (var index = 0; index < expression.InnerExpressions.Count; index++)
                {
                    var innerExpression = expression.InnerExpressions[index];

                    // Children are handled before their parent is tested, so an AND whose ORs
                    // became placeholders can then count as a leaf; for example, B AND (C OR D) at
                    // level 1 gives S with (S' OR B) and (S' OR C OR D).
                    expression.InnerExpressions[index] = GetExpressionReplacement(innerExpression, expressionNestedLevel, isNestedExpressionsAlreadyProcessed: false);
                }

                // The parent is tested again with its rewritten children, and the flag prevents a
                // second descent into them.
                expression = GetExpressionReplacement(expression, expressionNestingLevel, isNestedExpressionsAlreadyProcessed: true);
            }

            return expression;

            ExpressionBase GetExpressionReplacement(ExpressionBase expressionToReplace, int expressionLevel, bool isNestedExpressionsAlreadyProcessed)
            {
                if (expressionLevel > 0 && IsLeafConjunction(expressionToReplace))
                {
                    return GetLeafConjunctionReplacement(expressionToReplace);
                }
                else if (expressionLevel > 1 && IsLeafDisjunction(expressionToReplace))
                {
                    return GetLeafDisjunctionReplacement(expressionToReplace);
                }
                else if (!isNestedExpressionsAlreadyProcessed)
                {
                    return ReplaceLeafConjunctionsAndDisjunctionsRecursively(expressionToReplace, expressionLevel);
                }
                else
                {
                    return expressionToReplace;
                }
            }
        }

        private static bool IsLeafConjunction(ExpressionBase expression)
        {
            return expression.ExpressionType == ExpressionType.Conjunction && IsInnerExpressionsAreTermsOrTermNegations(expression);
        }

        private static bool IsLeafDisjunction(ExpressionBase expression)
        {
            return expression.ExpressionType == ExpressionType.Disjunction && IsInnerExpressionsAreTermsOrTermNegations(expression);
        }

        private static bool IsInnerExpressionsAreTermsOrTermNegations(ExpressionBase expression)
        {
            // Assumes every NOT has a child. An AND or OR with no children also counts as a leaf,
            // because All is true on an empty list.
            return expression.InnerExpressions.All(x => x.ExpressionType == ExpressionType.Term || (x.ExpressionType == ExpressionType.Negation && x.InnerExpressions[0].ExpressionType == ExpressionType.Term));
        }

        /// <summary>
        /// S stands for the AND, and each clause S' OR literal makes S true force that literal.
        /// Only this direction is added; after the negation stage, S appears un-negated in its
        /// parent.
        /// </summary>
        private ExpressionBase GetLeafConjunctionReplacement(ExpressionBase leafConjunction)
        {
            var serviceLeafTerm = CreateServiceComplementaryTerm();

            AddReplacementConditionForLeafConjunction(leafConjunction, serviceLeafTerm);

            return serviceLeafTerm;
        }

        /// <summary>
        /// The placeholder is a plain term, not a service term, and its OR's literals are inlined
        /// when the enclosing leaf AND is replaced.
        /// </summary>
        private ExpressionBase GetLeafDisjunctionReplacement(ExpressionBase leafDisjunction)
        {
            var leafTerm = CreateComplementaryTerm();
            _originalDisjunctionByReplacementTerm.Add(leafTerm, leafDisjunction);

            return leafTerm;
        }

        private void AddReplacementConditionForLeafConjunction(ExpressionBase leafConjunction, ExpressionTerm complementaryTerm)
        {
            // A single NOT node is shared by all the clauses built here.
            var termReplacementNegation = CreateExpressionNegation(complementaryTerm);

            foreach (var innerTerm in leafConjunction.InnerExpressions)
            {
                var disjunction = new ExpressionLogical(ExpressionType.Disjunction);
                disjunction.InnerExpressions.Add(termReplacementNegation);

                if (innerTerm.ExpressionType == ExpressionType.Term && _originalDisjunctionByReplacementTerm.TryGetValue(innerTerm as ExpressionTerm, out var originalDisjunction))
                {
                    // Place inner OR expressions directly to outter OR instead of nesting (A OR (B OR C)).
                    disjunction.InnerExpressions.AddRange(originalDisjunction.InnerExpressions);
                }
                else
                {
                    disjunction.InnerExpressions.Add(innerTerm);
                }

                // Each clause goes straight into the system AND rather than into the returned
                // expression.
                _clauseExpressionSystem.InnerExpressions.Add(disjunction);
            }
        }

        private static ExpressionBase CreateExpressionNegation(ExpressionBase expression)
        {
            var negation = new ExpressionLogical(ExpressionType.Negation);
            negation.InnerExpressions.Add(expression);

            return negation;
        }

        /// <summary>
        /// Each call uses a new GUID name for both operands of a NotEqual term, so each placeholder
        /// carries its own name.
        /// </summary>
        private static ExpressionTerm CreateComplementaryTerm()
        {
            var leafName = GenerateNewId();
            return ExpressionTermFlyweightFactory.Instance.GetExpressionTerm(TermOperator.NotEqual, new TermOperandVariable(leafName), new TermOperandNamedConstant(leafName));
        }

        private ExpressionTerm CreateServiceComplementaryTerm()
        {
            var serviceLeafTerm = CreateComplementaryTerm();
            _serviceComplementaryTerms.Add(serviceLeafTerm);

            return serviceLeafTerm;
        }

        private static string GenerateNewId()
        {
            // Formats the GUID as 32 hex digits without hyphens, upper-cased with the invariant
            // culture.
            return Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Clauses

        private ClauseLiteral GetClauseLiteral(ExpressionTerm literal, bool isNegatedLiteral)
        {
            // The flag comes from membership in the set, so only terms made by
            // CreateServiceComplementaryTerm since the last reset are flagged; OR placeholders are
            // not.
            var isServiceLiteral = _serviceComplementaryTerms.Contains(literal);
            return new ClauseLiteral(literal, isNegatedLiteral, isServiceLiteral);
        }

        private void AddClauseLiteral(ExpressionBase expression, List<ClauseLiteral> clause)
        {
            // Handles literals only: a NOT adds its term child as negated, a term adds itself, and
            // any other kind adds nothing.
            switch (expression.ExpressionType)
            {
                case ExpressionType.Negation:
                    clause.Add(GetClauseLiteral(expression.InnerExpressions[0] as ExpressionTerm, isNegatedLiteral: true));
                    break;
                case ExpressionType.Term:
                    clause.Add(GetClauseLiteral(expression as ExpressionTerm, isNegatedLiteral: false));
                    break;
            }
        }

        #endregion
    }
}

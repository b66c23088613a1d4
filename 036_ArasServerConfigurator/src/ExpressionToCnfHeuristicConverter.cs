/*
 * Turns one implication into CNF clauses by a fixed case table rather than by a general rewriting
 * algorithm. Each side may be a term, a negated term, or a flat AND/OR of such terms, and the
 * right side may also be a negated AND/OR. GetClauses strips an optional negation from the left
 * side and dispatches on the left shape to LeftIsAnd, LeftIsOr or LeftIsVariant. Those dispatch on
 * the right shape to one rule per pair of shapes. Each rule applies A → B = ¬A ∨ B with De Morgan
 * and distribution, and builds its clauses from the shared list helpers at the bottom. Clauses are
 * produced lazily as the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    /// <summary>
    /// The second ClauseLiteral argument is used throughout as the negation flag: a term that
    /// occurs negated in the final clause gets true, and a positive one gets false. The third
    /// argument is always false here.
    /// </summary>
    internal class ExpressionToCnfHeuristicConverter : ToCnfConverter
    {

        /// <summary>
        /// Only the top-level shape is checked here, eagerly. Shapes deeper inside the implication
        /// are checked later, while clauses are enumerated.
        /// </summary>
        public ExpressionToCnfHeuristicConverter(ExpressionBase baseExpression)
            : base(baseExpression)
        {
            // The expression must wrap exactly one child, and that child must be an Implication. A
            // base holding two implications, or a bare conjunction, throws before any clause is
            // built.
            if (baseExpression.InnerExpressions.Count != 1 ||
                baseExpression.InnerExpressions[0].ExpressionType != ExpressionType.Implication)
            {
                throw new NotSupportedException(
                    "Incoming expression must consist of the one IMPLICATION expression");
            }
        }

        /// <summary>
        /// Enumeration is deferred, so nothing below runs until the caller iterates. A left shape
        /// other than Conjunction, Disjunction or Term after unwrapping yields no clauses; for
        /// example, a doubly negated left side leaves a Negation and falls through.
        /// </summary>
        public override IEnumerable<List<ClauseLiteral>> GetClauses()
        {
            var impl = expression.InnerExpressions[0];
            // A negated left side turns ¬L → R into L ∨ R. So every rule below receives this flag
            // and, when it is set, emits the left literals positive instead of negated.
            bool isLeftNegation = impl.InnerExpressions[0].ExpressionType == ExpressionType.Negation;
            // Only one level of negation is removed. For ¬(A∧B) → C, innerLeft becomes the
            // conjunction A∧B and isLeftNegation is true.
            var innerLeft = !isLeftNegation ? impl.InnerExpressions[0] : impl.InnerExpressions[0].InnerExpressions[0];
            var innerRight = impl.InnerExpressions[1];
            // Dispatch is on the left shape only; each branch then picks its rule by the right
            // shape.
            switch (innerLeft.ExpressionType)
            {
                case ExpressionType.Conjunction:
                    foreach (var item in LeftIsAnd(innerLeft, innerRight, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
                case ExpressionType.Disjunction:
                    foreach (var item in LeftIsOr(innerLeft, innerRight, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
                case ExpressionType.Term:
                    foreach (var item in LeftIsVariant(innerLeft, innerRight, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a left conjunction. The right side is matched as an AND or OR first, then as a
        /// negated AND/OR, and last as a single term or negated term. Each match ends the iterator
        /// with yield break, so at most one rule runs.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> LeftIsAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation)
        {
            switch (right.ExpressionType)
            {
                case ExpressionType.Conjunction:
                    foreach (var item in AndImplicationAnd(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    yield break;
                case ExpressionType.Disjunction:
                    foreach (var item in AndImplicationOr(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    yield break;
            }

            // A negation whose child is a term is left for the single-variant case below. Only a
            // negated AND or OR is unwrapped here, and the rule receives that inner expression
            // rather than the negation.
            if (right.ExpressionType == ExpressionType.Negation &&
                right.InnerExpressions[0].ExpressionType != ExpressionType.Term)
            {
                var tmp = right.InnerExpressions[0];
                switch (tmp.ExpressionType)
                {
                    case ExpressionType.Disjunction:
                        foreach (var item in AndImplicationNotOr(left, tmp, isLeftNegation))
                        {
                            yield return item;
                        }
                        yield break;
                    case ExpressionType.Conjunction:
                        foreach (var item in AndImplicationNotAnd(left, tmp, isLeftNegation))
                        {
                            yield return item;
                        }
                        yield break;
                }
            }

            // Both a bare term and a negated term go to the same rule. OneVariantHelper works out
            // the literal's sign from the shape itself.
            if (right.ExpressionType == ExpressionType.Term ||
                right.ExpressionType == ExpressionType.Negation &&
                right.InnerExpressions[0].ExpressionType == ExpressionType.Term)
            {
                foreach (var item in AndImplicationOneVariant(left, right, isLeftNegation))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Handles a left disjunction with the same right-side cases as LeftIsAnd, written as a
        /// single switch. For a negation, the inner AND/OR is unwrapped, while a negated term is
        /// passed whole to OrImplicationOneVariant.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> LeftIsOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation)
        {
            switch (right.ExpressionType)
            {
                case ExpressionType.Conjunction:
                    foreach (var item in OrImplicationAnd(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    yield break;
                case ExpressionType.Disjunction:
                    foreach (var item in OrImplicationOr(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    yield break;
                case ExpressionType.Term:
                    foreach (var item in OrImplicationOneVariant(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    yield break;
                case ExpressionType.Negation:
                    // Only a negated AND or OR is unwrapped here; any other inner shape yields
                    // nothing from this branch.
                    if (right.InnerExpressions[0].ExpressionType != ExpressionType.Term)
                    {
                        var tmp = right.InnerExpressions[0];
                        switch (tmp.ExpressionType)
                        {
                            case ExpressionType.Disjunction:
                                foreach (var item in OrImplicationNotOr(left, tmp, isLeftNegation))
                                {
                                    yield return item;
                                }
                                break;
                            case ExpressionType.Conjunction:
                                foreach (var item in OrImplicationNotAnd(left, tmp, isLeftNegation))
                                {
                                    yield return item;
                                }
                                break;
                        }
                    }
                    else
                    {
                        foreach (var item in OrImplicationOneVariant(left, right, isLeftNegation))
                        {
                            yield return item;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles a single left term, including a term unwrapped from a left negation. In that
        /// case isLeftNegation flips the sign of the left literal in every rule it reaches.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> LeftIsVariant(ExpressionBase left, ExpressionBase right, bool isLeftNegation)
        {
            switch (right.ExpressionType)
            {
                case ExpressionType.Disjunction:
                    foreach (var item in OneVariantImplicationOr(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
                case ExpressionType.Conjunction:
                    foreach (var item in OneVariantImplicationAnd(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
                case ExpressionType.Term:
                    foreach (var item in OneVariantImplicationOneVariant(left, right, isLeftNegation))
                    {
                        yield return item;
                    }
                    break;
                case ExpressionType.Negation:
                    // The negation's child selects the rule. For a negated AND/OR the child is
                    // passed on, but for a negated term the whole negation is passed on.
                    var tmp = right.InnerExpressions[0];
                    switch (tmp.ExpressionType)
                    {
                        case ExpressionType.Disjunction:
                            foreach (var item in OneVariantImplicationNotOr(left, tmp, isLeftNegation))
                            {
                                yield return item;
                            }
                            break;
                        case ExpressionType.Conjunction:
                            foreach (var item in OneVariantImplicationNotAnd(left, tmp, isLeftNegation))
                            {
                                yield return item;
                            }
                            break;
                        case ExpressionType.Term:
                            // Unlike the two cases above, the negation itself is passed in, and
                            // OneVariantImplicationNotOneVariant reads its child.
                            foreach (var item in OneVariantImplicationNotOneVariant(left, right, isLeftNegation))
                            {
                                yield return item;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// (A∧B) → (C∧D) becomes one clause per right conjunct: {¬A,¬B,C} and {¬A,¬B,D}. With a
        /// negated left side, (A∧B) ∨ (C∧D) distributes into every pair of conjuncts, one from each
        /// side.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> AndImplicationAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = LeftAndListGenerationHelper(left);
                foreach (var item in RightAndListGenerationHelper(right, list))
                {
                    yield return item;
                }
            }
            else
            {
                // Pairwise product: with 2 left and 3 right conjuncts this yields 6 two-literal
                // clauses, e.g. {A,C}, {A,D}, {A,E}, {B,C} and so on.
                foreach (var leftInner in left.InnerExpressions)
                {
                    foreach (var rightInner in right.InnerExpressions)
                    {
                        yield return new List<ClauseLiteral>
                        {
                            leftInner.ExpressionType == ExpressionType.Term ? new ClauseLiteral(leftInner as ExpressionTerm, false, false) : new ClauseLiteral(leftInner.InnerExpressions[0] as ExpressionTerm, true, false),
                            rightInner.ExpressionType == ExpressionType.Term ? new ClauseLiteral(rightInner as ExpressionTerm, false, false) : new ClauseLiteral(rightInner.InnerExpressions[0] as ExpressionTerm, true, false)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// (A∧B) → (C∨D) is the single clause {¬A,¬B,C,D}. Negated, (A∧B) ∨ (C∨D) gives one clause
        /// per left conjunct: {A,C,D} and {B,C,D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> AndImplicationOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = LeftAndListGenerationHelper(left);
                list.AddRange(RightOrListGenerationHelper(right));
                yield return list;
            }
            else
            {
                // The right disjunction's literals form the shared prefix, and each left conjunct
                // is appended to its own copy of it as a positive literal.
                var list = RightOrListGenerationHelper(right);
                foreach (var item in LeftNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The right argument is the disjunction inside the negation, so ¬(C∨D) acts as ¬C∧¬D.
        /// Non-negated, this yields {¬A,¬B,¬C} and {¬A,¬B,¬D}; negated, it pairs every left
        /// conjunct with every negated right disjunct.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> AndImplicationNotOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = LeftAndListGenerationHelper(left);
                foreach (var item in RightNegationOrListGenerationHelper(right, list))
                {
                    yield return item;
                }
            }
            else
            {
                // With the left side negated, each clause pairs a left conjunct taken positive
                // with a right disjunct taken negated, so the sign flags are the reverse of those
                // in AndImplicationAnd's pairwise branch.
                foreach (var innerLeft in left.InnerExpressions)
                {
                    foreach (var innerRight in right.InnerExpressions)
                    {
                        yield return new List<ClauseLiteral>
                        {
                            innerLeft.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerLeft as ExpressionTerm, false, false) : new ClauseLiteral(innerLeft.InnerExpressions[0] as ExpressionTerm, true, false),
                            innerRight.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerRight as ExpressionTerm, true, false) : new ClauseLiteral(innerRight.InnerExpressions[0] as ExpressionTerm, false, false)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The right argument is the conjunction inside the negation, so ¬(C∧D) acts as ¬C∨¬D.
        /// Non-negated, this is the single clause {¬A,¬B,¬C,¬D}; negated, it gives {A,¬C,¬D} and
        /// {B,¬C,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> AndImplicationNotAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = LeftAndListGenerationHelper(left);
                list.AddRange(RightNegationAndListGenerationHelper(right));
                yield return list;
            }
            else
            {
                // RightNegationAndListGenerationHelper with one argument negates each bare term,
                // which is exactly the literal list ¬C∨¬D.
                var list = RightNegationAndListGenerationHelper(right);
                foreach (var item in LeftNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The right side is one term or negated term. (A∧B) → C gives {¬A,¬B,C}; negated, (A∧B) ∨
        /// C gives {A,C} and {B,C}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> AndImplicationOneVariant(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = LeftAndListGenerationHelper(left);
                list.Add(OneVariantHelper(right));
                yield return list;
            }
            else
            {
                var list = new List<ClauseLiteral> { OneVariantHelper(right) };
                foreach (var item in LeftNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// (A∨B) → (C∧D) distributes into every pair (¬Ai ∨ Cj): 2×2 gives 4 clauses. Negated,
        /// (A∨B) ∨ (C∧D) gives {A,B,C} and {A,B,D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OrImplicationAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                foreach (var innerLeft in left.InnerExpressions)
                {
                    foreach (var innerRight in right.InnerExpressions)
                    {
                        yield return new List<ClauseLiteral>
                        {
                            innerLeft.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerLeft as ExpressionTerm, true, false) : new ClauseLiteral(innerLeft.InnerExpressions[0] as ExpressionTerm, false, false),
                            innerRight.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerRight as ExpressionTerm, false, false) : new ClauseLiteral(innerRight.InnerExpressions[0] as ExpressionTerm, true, false)
                        };
                    }
                }
            }
            else
            {
                // The left disjuncts keep their own signs as a shared prefix, and each right
                // conjunct is added to a fresh copy of that prefix.
                var list = LeftNegationOrListGenerationHelper(left);
                foreach (var item in RightAndListGenerationHelper(right, list))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// (A∨B) → (C∨D) gives one clause per left disjunct, {¬A,C,D} and {¬B,C,D}. Negated, the
        /// whole thing is the single clause {A,B,C,D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OrImplicationOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                // The right disjunction forms the prefix. The list-taking
                // RightNegationAndListGenerationHelper then appends each left disjunct negated,
                // one clause per disjunct.
                var list = RightOrListGenerationHelper(right);
                foreach (var item in RightNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
            else
            {
                var list = LeftNegationOrListGenerationHelper(left);
                list.AddRange(RightOrListGenerationHelper(right));
                yield return list;
            }
        }

        /// <summary>
        /// The right argument is the disjunction inside the negation. Non-negated, (A∨B) → (¬C∧¬D)
        /// pairs every ¬Ai with every ¬Cj; negated, it gives {A,B,¬C} and {A,B,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OrImplicationNotOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                foreach (var innerLeft in left.InnerExpressions)
                {
                    foreach (var innerRight in right.InnerExpressions)
                    {
                        yield return new List<ClauseLiteral>
                        {
                            innerLeft.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerLeft as ExpressionTerm, true, false) : new ClauseLiteral(innerLeft.InnerExpressions[0] as ExpressionTerm, false, false),
                            innerRight.ExpressionType == ExpressionType.Term ? new ClauseLiteral(innerRight as ExpressionTerm, true, false) : new ClauseLiteral(innerRight.InnerExpressions[0] as ExpressionTerm, false, false)
                        };
                    }
                }
            }
            else
            {
                var list = LeftNegationOrListGenerationHelper(left);
                foreach (var item in RightNegationOrListGenerationHelper(right, list))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The right argument is the conjunction inside the negation, so ¬(C∧D) is ¬C∨¬D.
        /// Non-negated, this yields {¬C,¬D,¬A} and {¬C,¬D,¬B}; negated, it yields the single clause
        /// {A,B,¬C,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OrImplicationNotAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                // The one-argument overload builds the negated-right prefix, and the two-argument
                // overload then adds one negated left disjunct per clause.
                var list = RightNegationAndListGenerationHelper(right);
                foreach (var item in RightNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
            else
            {
                var list = LeftNegationOrListGenerationHelper(left);
                list.AddRange(RightNegationAndListGenerationHelper(right));
                yield return list;
            }
        }

        /// <summary>
        /// (A∨B) → C gives {C,¬A} and {C,¬B}, one clause per left disjunct with the right literal
        /// first. Negated, (A∨B) ∨ C is the single clause {A,B,C}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OrImplicationOneVariant(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            if (!isLeftNegation)
            {
                var list = new List<ClauseLiteral> { OneVariantHelper(right) };
                foreach (var item in RightNegationAndListGenerationHelper(left, list))
                {
                    yield return item;
                }
            }
            else
            {
                var list = LeftNegationOrListGenerationHelper(left);
                list.Add(OneVariantHelper(right));
                yield return list;
            }
        }

        /// <summary>
        /// A single left term L: L → (C∨D) is {¬L,C,D}. With a negated left, ¬L → (C∨D) is {L,C,D},
        /// which is why the left flag is !isLeftNegation.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            var list = new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false)
            };
            list.AddRange(RightOrListGenerationHelper(right));
            yield return list;
        }

        /// <summary>
        /// L → (C∧D) gives {¬L,C} and {¬L,D}; the one-literal prefix is copied for each right
        /// conjunct.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            var list = new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false)
            };
            foreach (var item in RightAndListGenerationHelper(right, list))
            {
                yield return item;
            }
        }

        /// <summary>
        /// The right argument is the disjunction inside the negation. L → ¬(C∨D) gives {¬L,¬C} and
        /// {¬L,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationNotOr(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            var list = new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false)
            };
            foreach (var item in RightNegationOrListGenerationHelper(right, list))
            {
                yield return item;
            }
        }

        /// <summary>
        /// The right argument is the conjunction inside the negation. L → ¬(C∧D) is the single
        /// clause {¬L,¬C,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationNotAnd(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            var list = new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false)
            };
            list.AddRange(RightNegationAndListGenerationHelper(right));
            yield return list;
        }

        /// <summary>
        /// The right argument is still the Negation node, so its child supplies the term, and that
        /// literal is marked negated. L → ¬R is {¬L,¬R}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationNotOneVariant(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            yield return new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false),
                new ClauseLiteral(right.InnerExpressions[0] as ExpressionTerm, true, false)
            };
        }

        /// <summary>
        /// L → R is the single clause {¬L,R}, or {L,R} when the left side was negated.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> OneVariantImplicationOneVariant(ExpressionBase left, ExpressionBase right, bool isLeftNegation = false)
        {
            yield return new List<ClauseLiteral>
            {
                new ClauseLiteral(left as ExpressionTerm, !isLeftNegation, false),
                new ClauseLiteral(right as ExpressionTerm, false, false)
            };
        }

        /// <summary>
        /// Turns a conjunction's children into the negated literals of ¬(X∧Y) = ¬X∨¬Y. A bare term
        /// gets the flag true, and a negated term contributes its child with false, so ¬B yields B.
        /// Any child other than a term or a negated term throws NotSupportedException.
        /// </summary>
        private static List<ClauseLiteral> LeftAndListGenerationHelper(ExpressionBase expression)
        {
            List<ClauseLiteral> list = new List<ClauseLiteral>();
            foreach (var item in expression.InnerExpressions)
            {
                switch (item.ExpressionType)
                {
                    case ExpressionType.Negation:
                        list.Add(new ClauseLiteral(item.InnerExpressions[0] as ExpressionTerm, false, false));
                        break;
                    case ExpressionType.Term:
                        list.Add(new ClauseLiteral(item as ExpressionTerm, true, false));
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            return list;
        }

        /// <summary>
        /// Negating the left side turns L → R into L ∨ R, so a left disjunction keeps its literals'
        /// own signs, the same as a right disjunction.
        /// </summary>
        private static List<ClauseLiteral> LeftNegationOrListGenerationHelper(ExpressionBase expression)
        {
            return RightOrListGenerationHelper(expression);
        }

        /// <summary>
        /// ¬(C∧D) needs the same flipped signs as a conjunction on the left of an implication, so
        /// this delegates to the left-AND builder.
        /// </summary>
        private static List<ClauseLiteral> RightNegationAndListGenerationHelper(ExpressionBase expression)
        {
            return LeftAndListGenerationHelper(expression);
        }

        /// <summary>
        /// Turns a disjunction's children into literals with their own signs: a term gets false,
        /// and a negated term contributes its child with true. Any other child shape throws
        /// NotSupportedException.
        /// </summary>
        private static List<ClauseLiteral> RightOrListGenerationHelper(ExpressionBase expression)
        {
            List<ClauseLiteral> list = new List<ClauseLiteral>();
            foreach (var item in expression.InnerExpressions)
            {
                switch (item.ExpressionType)
                {
                    case ExpressionType.Negation:
                        list.Add(new ClauseLiteral(item.InnerExpressions[0] as ExpressionTerm, true, false));
                        break;
                    case ExpressionType.Term:
                        list.Add(new ClauseLiteral(item as ExpressionTerm, false, false));
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            return list;
        }

        /// <summary>
        /// Distributes a conjunction over a shared prefix: it yields one clause per conjunct, each
        /// being a copy of the prefix plus that conjunct with its own sign. With a prefix of {¬A}
        /// and C∧¬D, it yields {¬A,C} and {¬A,¬D}.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> RightAndListGenerationHelper(ExpressionBase expression, List<ClauseLiteral> list)
        {
            foreach (var item in expression.InnerExpressions)
            {
                // Copying the prefix keeps the yielded clauses independent of each other and of
                // the caller's list. Any child that is not a Term is treated as a negation and its
                // first child is cast to ExpressionTerm.
                yield return new List<ClauseLiteral>(list)
                {
                    item.ExpressionType == ExpressionType.Term ? new ClauseLiteral(item as ExpressionTerm, false, false) : new ClauseLiteral(item.InnerExpressions[0] as ExpressionTerm, true, false)
                };
            }
        }

        /// <summary>
        /// With the left side negated, its conjunction is distributed with positive signs, which is
        /// exactly what RightAndListGenerationHelper already produces.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> LeftNegationAndListGenerationHelper(ExpressionBase expression, List<ClauseLiteral> list)
        {
            foreach (var item in RightAndListGenerationHelper(expression, list))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Like RightAndListGenerationHelper but with each child's sign flipped. It yields one
        /// clause per child, each a copy of the prefix plus that child negated. It serves both
        /// ¬(C∨D) = ¬C∧¬D on the right and a disjunction on the left, whose disjuncts become
        /// separate clauses with each disjunct negated.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> RightNegationOrListGenerationHelper(ExpressionBase expression, List<ClauseLiteral> list)
        {
            foreach (var item in expression.InnerExpressions)
            {
                yield return new List<ClauseLiteral>(list)
                {
                    item.ExpressionType == ExpressionType.Term ? new ClauseLiteral(item as ExpressionTerm, true, false) : new ClauseLiteral(item.InnerExpressions[0] as ExpressionTerm, false, false)
                };
            }
        }

        /// <summary>
        /// This overload differs from the one-argument RightNegationAndListGenerationHelper: it
        /// returns one clause per child rather than a single literal list.
        /// </summary>
        private static IEnumerable<List<ClauseLiteral>> RightNegationAndListGenerationHelper(ExpressionBase expression, List<ClauseLiteral> list)
        {
            foreach (var item in RightNegationOrListGenerationHelper(expression, list))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Builds one literal from a term or a negated term, signed as it appears on the right side
        /// of an implication. Any other shape throws NotSupportedException.
        /// </summary>
        private static ClauseLiteral OneVariantHelper(ExpressionBase expression)
        {
            ClauseLiteral literal;
            switch (expression.ExpressionType)
            {
                case ExpressionType.Negation:
                    literal = new ClauseLiteral(expression.InnerExpressions[0] as ExpressionTerm, true, false);
                    break;
                case ExpressionType.Term:
                    literal = new ClauseLiteral(expression as ExpressionTerm, false, false);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return literal;
        }

    }
}

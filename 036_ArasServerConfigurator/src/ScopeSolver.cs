/*
 * Enumerates the combinations of variable terms that satisfy a scope's rules by turning the scope
 * into SAT clauses and solving them again and again with a Minisat-backed solver. The constructor
 * builds or reuses data cached in the scope: the solver and boolean-variable state after the
 * scope's clauses are loaded, the IsNull term for each nullable variable, and the boolean ids of
 * variables that are not ExactlyOne. Setting Condition adds an expression's clauses on top of that
 * initial state and snapshots the result. FindAllCombinations solves, yields one term list per
 * solution, adds a clause that excludes that solution, and finally rolls the solver back to the
 * condition or initial snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Configurator;
using MinisatSolver.NET;

namespace Aras.Server.Configurator
{
    internal sealed class ScopeSolver : IScopeSolver
    {
        /// <summary>
        /// The constructor caches its data in the scope under these keys, so any later ScopeSolver
        /// built on the same scope reuses that data instead of computing it again.
        /// </summary>
        private const string ScopeSolverCacheKey2Scope = "scopeSolverCache$Key2Scope";
        private const string ScopeSolverCacheKey2NullableVariables = "scopeSolverCache$Key2NullableVariables";
        private const string ScopeSolverCacheKey2NotExactlyOneVariables = "scopeSolverCache$Key2NotExactlyOneVariables";

        /// <summary>
        /// Solver state right after the scope's own clauses are loaded; this class's Dispose leaves
        /// it alone because it is shared through the scope cache.
        /// </summary>
        private MinisatSolver.NET.ISolverStateSnapshot _solverStateInitial;
        /// <summary>
        /// Solver state after Condition's clauses are added to the initial state; it is null while
        /// no condition is set.
        /// </summary>
        private MinisatSolver.NET.ISolverStateSnapshot _solverStateCondition;

        private readonly SatBooleanVariableContext _booleanVariableContext;
        private ISatBooleanVariableContextStateSnapshot _booleanVariableContextStateInitial;
        private readonly MissingTermsHunter _missingTermsHunter;

        private ExpressionBase _condition;

        private readonly bool _supportExtendedTermForms;

        private readonly SatSolver _solver = new SatSolver(new MinisatSolver.NET.MinisatSolver());
        private readonly Scope _scope;
        private ReadOnlyScope _readOnlyScope;
        private readonly Dictionary<string, ExpressionTerm> _nullTermByNullableVariableIds;
        private readonly HashSet<string> _notExactlyOneVariableBooleanIds;

        public ReadOnlyScope Scope =>
            _readOnlyScope ?? (_readOnlyScope = new ReadOnlyScope(_scope));

        public ExpressionBase Condition
        {
            get => _condition;
            set
            {
                // Roll back to the scope-only state first, so the old condition's clauses do not
                // stay in the solver next to the new ones.
                if (_condition != null)
                {
                    _solver.SetStateSnapshot(_solverStateInitial);
                    _booleanVariableContext.SetStateSnapshot(_booleanVariableContextStateInitial);
                }

                // Setting null after a condition leaves the solver at the initial state with no
                // condition snapshot, so FindAllCombinations restores to the initial state.
                if (_solverStateCondition != null)
                {
                    _solverStateCondition.Dispose();
                    _solverStateCondition = null;
                }

                _condition = value;

                if (_condition != null)
                {
                    AddExpressionClausesToSolver(_condition);
                    _solverStateCondition = _solver.CreateStateSnapshot();
                }
            }
        }

        internal ScopeSolver(Scope scope, bool supportExtendedTermForms)
        {
            _booleanVariableContext = new SatBooleanVariableContext();
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
            _supportExtendedTermForms = supportExtendedTermForms;
            _missingTermsHunter = new MissingTermsHunter(_scope, _booleanVariableContext, _supportExtendedTermForms);

            // If the cached item is of another type, the cast below turns it into null and
            // SetInitialSolverStateSnapshot throws NotSupportedException.
            if (_scope.TryGetItem(ScopeSolverCacheKey2Scope, out Aras.Server.Core.Configurator.ISolverStateSnapshot stateSnapshotTmp))
            {
                SetInitialSolverStateSnapshot(stateSnapshotTmp as ScopeSolverStateSnapshot);
            }
            else
            {
                // Nothing is cached yet, so convert the scope to clause sources, load every
                // clause, snapshot the solver and the boolean context, and store the pair in the
                // scope.
                var clauseSourceConverter = new ScopeToClauseSourcesConverter(_scope, _booleanVariableContext, _supportExtendedTermForms);
                foreach (var clauseSource in clauseSourceConverter.GetClauseSources())
                {
                    foreach (var clause in clauseSource.GetClauses())
                    {
                        _solver.AddClause(clause, _booleanVariableContext);
                    }
                }

                _solverStateInitial = _solver.CreateStateSnapshot();
                _booleanVariableContextStateInitial = _booleanVariableContext.CreateStateSnapshot();

                stateSnapshotTmp = CreateInitialSolverStateSnapshot();
                _scope.AddOrUpdateItem(ScopeSolverCacheKey2Scope, stateSnapshotTmp);
            }

            // Maps each nullable variable id to its IsNull term; ToDictionary throws if a variable
            // id repeats.
            if (!_scope.TryGetItem(ScopeSolverCacheKey2NullableVariables, out _nullTermByNullableVariableIds))
            {
                _nullTermByNullableVariableIds =
                    _scope.VariableList
                        .Where(variable => variable.BehaviorType == BehaviorType.Nullable)
                        .ToDictionary(
                            variable => variable.Id,
                            variable => new ExpressionTerm(
                                TermOperator.IsNull,
                                new TermOperandVariable(variable.Id)));
                _scope.AddOrUpdateItem(ScopeSolverCacheKey2NullableVariables, _nullTermByNullableVariableIds);
            }

            // Boolean ids whose left operand is a variable that is not ExactlyOne; these join
            // every exclusion clause in FindAllCombinations.
            if (!_scope.TryGetItem(ScopeSolverCacheKey2NotExactlyOneVariables, out _notExactlyOneVariableBooleanIds))
            {
                _notExactlyOneVariableBooleanIds =
                    _booleanVariableContext.LookupBooleanByOperandLeft(
                        _scope.VariableList
                            .Where(x => x.BehaviorType != BehaviorType.ExactlyOne)
                            .Select(variable => new TermOperandVariable(variable.Id))).ToHashSet();
                _scope.AddOrUpdateItem(ScopeSolverCacheKey2NotExactlyOneVariables, _notExactlyOneVariableBooleanIds);
            }
        }

        /// <summary>
        /// The extra condition's clauses are added at call time, before enumeration starts; the
        /// other overload's finally rolls them back when enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public IEnumerable<IEnumerable<ExpressionTerm>> FindAllCombinations(
            IList<Variable> selectVariables,
            ExpressionBase additionalCondition)
        {
            AddExpressionClausesToSolver(additionalCondition);
            return FindAllCombinations(selectVariables);
        }

        /// <summary>
        /// This is a lazy iterator: nothing runs until it is enumerated, and each step solves once.
        /// If the selection is null, or none of its booleans is among the scope's named-constant
        /// booleans, all booleans and all nullable variables are reported.
        /// </summary>
        public IEnumerable<IEnumerable<ExpressionTerm>> FindAllCombinations(IList<Variable> selectVariables)
        {
            IList<string> selectVariantBooleanIds = null;
            var selectVariantNullTermByNullableVariableIds = _nullTermByNullableVariableIds;

            if (selectVariables != null)
            {
                var temp = _booleanVariableContext
                    .LookupBooleanByOperandLeft(
                        selectVariables.Select(variable => new TermOperandVariable(variable.Id)))
                    .IntersectWithDuplicates(_missingTermsHunter.ScopeNamedConstantsBooleanIds)
                    .ToList();

                if (temp.Count > 0)
                {
                    selectVariantBooleanIds = temp;

                    var ids = _booleanVariableContext.ConvertToTerm(selectVariantBooleanIds)
                        .Select(term => term.OperandLeft.GetId()).Distinct();

                    // Only the selected variables that are nullable can get an IsNull term.
                    selectVariantNullTermByNullableVariableIds = ids.Where(id => _nullTermByNullableVariableIds.ContainsKey(id))
                        .ToDictionary(id => id, id => _nullTermByNullableVariableIds[id]);
                }
            }

            try
            {
                while (_solver.Solve())
                {
                    Dictionary<string, bool> foundSolution;

                    if (selectVariantBooleanIds != null)
                    {
                        _solver.Results(selectVariantBooleanIds, out foundSolution);
                    }
                    else
                    {
                        _solver.Results(out foundSolution);
                    }

                    IEnumerable<KeyValuePair<string, bool>> foundSolutionFiltered;

                    // Without extended forms only true booleans count. With them, a boolean with a
                    // variable on the right counts when it is true; a boolean with any other right
                    // operand counts whether true or false, as long as the missing-terms hunter
                    // finds no missing terms for its term.
                    if (!_supportExtendedTermForms)
                    {
                        foundSolutionFiltered = foundSolution.Where(boolean => boolean.Value);
                    }
                    else
                    {
                        foundSolutionFiltered = foundSolution.Where(boolean =>
                        {
                            var term = _booleanVariableContext.ConvertToTerm(boolean.Key);
                            var operandRightType = term.OperandRight.OperandType;
                            return
                                boolean.Value && operandRightType == TermOperandType.Variable ||
                                operandRightType != TermOperandType.Variable && !_missingTermsHunter.GetMissingTerms(term).Any();
                        });
                    }

                    // The true booleans among the kept ones become the yielded terms, and their
                    // left-operand variable ids decide which nullable variables are left out of
                    // IsNull.
                    var falseBooleanIdsEnum = foundSolutionFiltered
                        .Where(boolean => boolean.Value)
                        .Select(boolean => boolean.Key);
                    var foundSolutionFilteredVariableIds = _booleanVariableContext.ConvertToTerm(falseBooleanIdsEnum)
                        .Select(term => term.OperandLeft.GetId()).ToHashSet();
                    // A nullable variable with no true boolean in this solution is reported as
                    // IsNull; for example, if nullable V has no term set true, IsNull(V) is
                    // appended.
                    var resultNullTermEnum =
                        selectVariantNullTermByNullableVariableIds.Where(v => !foundSolutionFilteredVariableIds.Contains(v.Key)).Select(v => v.Value);

                    // Stops without adding an exclusion clause when a solution keeps no booleans
                    // and yields no IsNull terms.
                    if (!foundSolutionFiltered.Any() && !resultNullTermEnum.Any())
                    {
                        yield break;
                    }

                    yield return _booleanVariableContext.ConvertToTerm(falseBooleanIdsEnum).Concat(resultNullTermEnum);

                    // Flips values to build the exclusion clause. Example: the solution {b1=true,
                    // b2=false, b3=true} without extended forms gives {b1=false, b3=false}; if b2
                    // is a non-ExactlyOne boolean, it gives {b1=false, b2=true, b3=false}.
                    if (_notExactlyOneVariableBooleanIds.Any())
                    {
                        foundSolutionFiltered = foundSolution
                            .Where(x => x.Value || _notExactlyOneVariableBooleanIds.Contains(x.Key))
                            .ToDictionary(variant => variant.Key, variant => !variant.Value);
                    }
                    else
                    {
                        foundSolutionFiltered = foundSolutionFiltered.ToDictionary(variant => variant.Key, variant => !variant.Value);
                    }
                    // After this clause the next Solve must differ from the yielded solution in at
                    // least one of these booleans, or it fails and the loop ends.
                    _solver.AddClause(foundSolutionFiltered);
                }
            }
            finally
            {
                // Drops the exclusion clauses and any additional-condition clauses, so the next
                // call starts again from the condition, or from the scope alone when no condition
                // is set.
                _solver.SetStateSnapshot(_solverStateCondition ?? _solverStateInitial);
            }
        }

        /// <summary>
        /// Adds an expression's clauses plus the clauses for its missing terms; a null expression
        /// adds nothing.
        /// </summary>
        private void AddExpressionClausesToSolver(ExpressionBase expression)
        {
            if (expression != null)
            {
                var expressionClauseSource = new ExpressionClauseSource(expression, _supportExtendedTermForms);

                foreach (var clause in expressionClauseSource.GetClauses())
                {
                    _solver.AddClause(clause, _booleanVariableContext);
                }

                // Works on a copy of the scope's cached missing-term set, so this method does not
                // change the cache itself.
                var scopeMissingTermsCopy = new HashSet<ExpressionTerm>(((IKeyedItemCollection<string, object>)_scope)["ScopeMissingTermCacheKey2Scope"] as HashSet<ExpressionTerm>);

                // HashSet.Add returns false for a term that is already in the copy, so a missing
                // term the scope already knows adds no clauses, and a term repeated within the
                // expression adds its clauses only once.
                var addedMissingTerms = _missingTermsHunter.GetMissingTermsClauseSources(expression)
                    .Where(missingTermSource => scopeMissingTermsCopy.Add(missingTermSource.Term))
                    .SelectMany(missingTermSource => missingTermSource.GetClauses());

                foreach (var clause in addedMissingTerms)
                {
                    _solver.AddClause(clause, _booleanVariableContext);
                }
            }
        }

        /// <summary>
        /// Pairs the solver snapshot with the boolean-context snapshot so that both can be cached
        /// in the scope as one item; Dispose releases only the solver snapshot.
        /// </summary>
        private sealed class ScopeSolverStateSnapshot : IScopeSolverStateSnapshot
        {
            internal MinisatSolver.NET.ISolverStateSnapshot MinisatSolverStateSnapshot { get; }
            internal ISatBooleanVariableContextStateSnapshot SatBooleanVariableContextStateSnapshot { get; }

            internal ScopeSolverStateSnapshot(
                MinisatSolver.NET.ISolverStateSnapshot minisatSolverStateSnapshot,
                ISatBooleanVariableContextStateSnapshot satBooleanVariableContextStateSnapshot
            )
            {
                MinisatSolverStateSnapshot = minisatSolverStateSnapshot;
                SatBooleanVariableContextStateSnapshot = satBooleanVariableContextStateSnapshot;
            }

            public void Dispose()
            {
                MinisatSolverStateSnapshot.Dispose();
            }
        }

        private IScopeSolverStateSnapshot CreateInitialSolverStateSnapshot()
        {
            var solverStateSnapshot =
                new ScopeSolverStateSnapshot(
                    _solverStateInitial,
                    _booleanVariableContextStateInitial);
            return solverStateSnapshot;
        }

        /// <summary>
        /// Restores both the solver and the boolean context from a cached pair; a null snapshot
        /// also fails the type check and throws.
        /// </summary>
        private void SetInitialSolverStateSnapshot(IScopeSolverStateSnapshot stateSnapshot)
        {
            if (!(stateSnapshot is ScopeSolverStateSnapshot solverStateSnapshot))
            {
                throw new NotSupportedException("Unsupported state snapshot type");
            }

            _solverStateInitial = solverStateSnapshot.MinisatSolverStateSnapshot;
            _solver.SetStateSnapshot(_solverStateInitial);

            _booleanVariableContextStateInitial =
                solverStateSnapshot.SatBooleanVariableContextStateSnapshot;
            _booleanVariableContext.SetStateSnapshot(_booleanVariableContextStateInitial);
        }

        /// <summary>
        /// Releases the condition snapshot and the solver; the initial snapshots stay, because they
        /// are shared through the scope cache.
        /// </summary>
        public void Dispose()
        {
            _solverStateCondition?.Dispose();
            _solverStateCondition = null;
            _solver?.Dispose();
        }
    }
}

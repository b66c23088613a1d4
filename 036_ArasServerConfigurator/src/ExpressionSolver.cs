/*
 * Wraps a SAT solver so that one boolean expression can be solved for every satisfying
 * combination. Init loads the expression's clauses into the solver and takes a state snapshot.
 * FindAllCombinations then solves lazily in a loop, yielding each solution as terms and adding a
 * clause that blocks it before solving again. When the enumeration finishes or is abandoned, the
 * solver is set back to the snapshot, so it can be enumerated again.
 */
using Aras.Server.Core.Configurator;
using MinisatSolver.NET;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Configurator
{
    /// <summary>
    /// A packaging class for <see cref="SatSolver"/>.
    /// <br></br>
    /// An instance ia initialized with an expression to be solved.
    /// The instance can produce multiple combinations of found solutions.
    /// </summary>
    internal class ExpressionSolver : IExpressionSolver
    {
        /// <summary>
        /// Maps operands to the solver's boolean ids. The same instance is used when adding
        /// clauses, looking up selected variables and converting results, so the ids agree across
        /// those calls.
        /// </summary>
        public SatBooleanVariableContext BooleanVariableContext { get; }

        /// <summary>
        /// Contains all input clauses as expression terms.
        /// </summary>
        public ExpressionBase Expression { get; private set; } = null;

        private readonly SatSolver _solver = new SatSolver(new MinisatSolver.NET.MinisatSolver());

        /// <summary>
        /// Set by Init after the expression clauses are added. It holds the expression clauses but
        /// none of the blocking clauses added during enumeration.
        /// </summary>
        private MinisatSolver.NET.ISolverStateSnapshot _solverStateCondition = null;
        private bool _disposed = false;

        internal ExpressionSolver()
        {
            BooleanVariableContext = new SatBooleanVariableContext();
        }
        
        /// <exception cref="ArgumentException"></exception>
        public IExpressionSolver Init(ExpressionBase expression)
        {
            Expression = expression;

            AddClausesToSolver();
            _solverStateCondition = _solver.CreateStateSnapshot();

            return this;
        }

        /// <exception cref="ArgumentException"></exception>
        private void AddClausesToSolver()
        {
            ExpressionClauseSource clauseSource = new ExpressionClauseSource(Expression, false);

            foreach (List<ClauseLiteral> clause in clauseSource.GetClauses())
            {
                _solver.AddClause(clause, BooleanVariableContext);
            }
        }

        /// <exception cref="SolverException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="AggregateException"></exception>
        public IEnumerable<IEnumerable<ExpressionTerm>> FindAllCombinations(IList<Variable> selectVariables)
        {
            // A null list means every solver boolean is read back and blocked, not just the
            // selected variables.
            IList<string> selectVariantBooleanIds = selectVariables != null
                ? BooleanVariableContext.LookupBooleanByOperandLeft(
                        selectVariables.Select(variable => new TermOperandVariable(variable.Id)))
                    .ToList()
                : null;

            try
            {
                // This runs only while the caller enumerates. The finally block runs on completion
                // or when the enumerator is disposed early.
                while (_solver.Solve())
                {
                    Dictionary<string, bool> foundSolution;

                    if (selectVariantBooleanIds != null)
                        _solver.Results(selectVariantBooleanIds, out foundSolution);
                    else
                        _solver.Results(out foundSolution);

                    // Only booleans assigned true become terms in the yielded combination.
                    var includedBooleanIds = foundSolution
                        .Where(boolean => boolean.Value)
                        .Select(boolean => boolean.Key);

                    // A shortcut - process variables and variant combination at the caller side
                    yield return BooleanVariableContext.ConvertToTerm(includedBooleanIds);

                    // Each value is inverted to form a blocking clause. For example, {a:true,
                    // b:false} becomes one clause that forbids that exact assignment. With
                    // selected variables, solutions that differ only outside the selection are
                    // blocked together, so each yielded combination is distinct over the
                    // selection.
                    IEnumerable<KeyValuePair<string, bool>> excludedBooleanIds = foundSolution
                        .ToDictionary(variant => variant.Key, variant => !variant.Value);

                    _solver.AddClause(excludedBooleanIds);

                    foundSolution = null;
                }
            }
            finally
            {
                _solver.SetStateSnapshot(_solverStateCondition);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~ExpressionSolver()
        {
            Dispose(false);
        }
        /// <summary>
        /// The snapshot and solver are released only on the disposing path. The finalizer path just
        /// marks the instance disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _solverStateCondition?.Dispose();
                    _solverStateCondition = null;
                    _solver?.Dispose();
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// The returned solver has no clauses until Init is called.
        /// </summary>
        public static IExpressionSolver CreateSolver() => new ExpressionSolver();
    }
}

/*
 * Wraps an IMinisatSolver and forwards every call to it. The wrapper also records the boolean ids
 * of service clause literals so that these can be removed from the solutions it reports. AddClause
 * with a SatBooleanVariableContext converts literals and collects the service ids. Results,
 * FindDecisions and FindAllDecisions then strip those ids from their output. Clone and state
 * snapshots copy the id set with the inner solver's state, and restoring a snapshot replaces the
 * set, so the set always stays paired with the solver state it belongs to.
 */
namespace Aras.Server.Configurator
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using MinisatSolver.NET;

  internal class SatSolver : IMinisatSolver
  {
    protected IMinisatSolver solver;
    /// <summary>
    /// Holds the boolean ids of service literals; any result key in this set is filtered out of
    /// reported solutions.
    /// </summary>
    private HashSet<string> _complementaryTermBooleanIds = new HashSet<string>();

    internal SatSolver(IMinisatSolver solver)
    {
      this.solver = solver;
    }

    private SatSolver(IMinisatSolver solver, HashSet<string> complementaryTermBooleanIds) : this(solver)
    {
      _complementaryTermBooleanIds = complementaryTermBooleanIds;
    }

    public bool AddClause(IEnumerable<KeyValuePair<string, bool>> clause) => solver.AddClause(clause);

    /// <summary>
    /// Each literal becomes an (id, value) pair whose value is true when the literal is not
    /// negated. Service literals are also recorded for filtering.
    /// </summary>
    public bool AddClause(List<ClauseLiteral> clause, SatBooleanVariableContext booleanVariableContext)
    {
      var convertedClause = new List<KeyValuePair<string, bool>>();
      clause.ForEach((clauseLiteral) =>
       {
         var convertedLiteral = booleanVariableContext.ConvertToBoolean(clauseLiteral.Literal);
         if (clauseLiteral.IsService)
         {
           _complementaryTermBooleanIds.Add(convertedLiteral);
         }
         convertedClause.Add(new KeyValuePair<string, bool>(convertedLiteral, !clauseLiteral.IsNegated));
       });

      return solver.AddClause(convertedClause);
    }

    public bool AddSingleClause(string var, bool value) => solver.AddSingleClause(var, value);

    /// <summary>
    /// Clearing the set together with the inner solver keeps stale service ids from hiding
    /// variables in later results.
    /// </summary>
    public void Clean()
    {
      _complementaryTermBooleanIds.Clear();
      solver.Clean();
    }

    /// <summary>
    /// The clone gets its own copy of the set, so clauses added to either solver afterwards do not
    /// change the other's filtering.
    /// </summary>
    public IMinisatSolver Clone() => new SatSolver(solver.Clone(), new HashSet<string>(_complementaryTermBooleanIds));

    public void ConfictClause(out Dictionary<string, bool> clause) => solver.ConfictClause(out clause);

    public ISolverStateSnapshot CreateStateSnapshot() => new SatSolverStateSnapshot(solver.CreateStateSnapshot(), new HashSet<string>(_complementaryTermBooleanIds));

    /// <summary>
    /// Each decision dictionary is filtered separately, and a null list stays null.
    /// </summary>
    public bool FindAllDecisions(out List<Dictionary<string, bool>> decisions)
    {
      var found = solver.FindAllDecisions(out decisions);
      decisions = decisions?.Select(FilterSolverResults).ToList();
      return found;
    }

    public bool FindDecisions(out List<Dictionary<string, bool>> decisions, int countDecisions)
    {
      var found = solver.FindDecisions(out decisions, countDecisions);
      decisions = decisions?.Select(FilterSolverResults).ToList();
      return found;
    }

    /// <summary>
    /// The partial result is passed through as the inner solver returns it, with no filtering.
    /// </summary>
    public bool PartialSolve(IEnumerable<KeyValuePair<string, bool>> clause, out Dictionary<string, bool> result) => solver.PartialSolve(clause, out result);

    public bool Results(out Dictionary<string, bool> stringArray)
    {
      if (solver.Results(out stringArray))
      {
        stringArray = FilterSolverResults(stringArray);
        return true;
      }
      return false;
    }

    public bool Results(IList<string> selectListOfStrings, out Dictionary<string, bool> stringArray)
    {
      if (solver.Results(selectListOfStrings, out stringArray))
      {
        stringArray = FilterSolverResults(stringArray);
        return true;
      }
      return false;
    }

    public void SetStateSnapshot(ISolverStateSnapshot state)
    {
      if (state is null)
      {
        throw new ArgumentNullException(nameof(state));
      }
      // A snapshot that did not come from this wrapper carries no service ids, so the set is reset
      // to empty after the inner state is restored.
      if (state is not SatSolverStateSnapshot satSolverStateSnapshot)
      {
        solver.SetStateSnapshot(state);
        _complementaryTermBooleanIds = new HashSet<string>();
        return;
      }
      solver.SetStateSnapshot(satSolverStateSnapshot.SolverStateSnapshot);
      _complementaryTermBooleanIds = new HashSet<string>(satSolverStateSnapshot.ComplementaryTermBooleanIds);
    }

    public bool Simplify() => solver.Simplify();

    public bool Solve() => solver.Solve();

    public void Dispose() => solver.Dispose();

    /// <summary>
    /// Builds a new dictionary instead of editing the solver's result in place.
    /// </summary>
    private Dictionary<string, bool> FilterSolverResults(Dictionary<string, bool> stringArray)
    {
      return stringArray.Where((boolean) => !_complementaryTermBooleanIds.Contains(boolean.Key)).ToDictionary(boolean => boolean.Key, boolean => boolean.Value);
    }
  }
}

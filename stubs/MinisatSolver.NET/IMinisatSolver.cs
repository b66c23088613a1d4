// Stand-in for the MinisatSolver.NET package, which NuGet does not serve: the members the
// configurator calls, over a small DPLL solver (MinisatSolver below). Variables are named by strings;
// a literal is a name with its polarity (true: the variable, false: its negation).
using System;
using System.Collections.Generic;

namespace MinisatSolver.NET
{
    public interface IMinisatSolver : IDisposable
    {
        /// <summary>Adds a disjunction of literals; false once the clauses can't be satisfied.</summary>
        bool AddClause(IEnumerable<KeyValuePair<string, bool>> clause);

        bool AddSingleClause(string var, bool value);

        /// <summary>Drops every clause and variable.</summary>
        void Clean();

        IMinisatSolver Clone();

        /// <summary>The assumptions of the last failed PartialSolve.</summary>
        void ConfictClause(out Dictionary<string, bool> clause);

        ISolverStateSnapshot CreateStateSnapshot();

        void SetStateSnapshot(ISolverStateSnapshot state);

        /// <summary>Every model over the solver's variables; false when there is none.</summary>
        bool FindAllDecisions(out List<Dictionary<string, bool>> decisions);

        /// <summary>At most countDecisions models.</summary>
        bool FindDecisions(out List<Dictionary<string, bool>> decisions, int countDecisions);

        /// <summary>Solves with the literals given assumed; result is the model found.</summary>
        bool PartialSolve(IEnumerable<KeyValuePair<string, bool>> clause, out Dictionary<string, bool> result);

        /// <summary>The model of the last successful Solve.</summary>
        bool Results(out Dictionary<string, bool> stringArray);

        /// <summary>The model of the last successful Solve, for the variables named only.</summary>
        bool Results(IList<string> selectListOfStrings, out Dictionary<string, bool> stringArray);

        /// <summary>False when the clauses already contradict each other by unit propagation.</summary>
        bool Simplify();

        bool Solve();
    }

    /// <summary>A saved set of clauses that SetStateSnapshot restores.</summary>
    public interface ISolverStateSnapshot : IDisposable
    {
    }
}

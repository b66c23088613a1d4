// Stand-in for the MinisatSolver.NET package, which NuGet does not serve: a small DPLL solver (unit
// propagation and backtracking, false tried first) with the members the configurator calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MinisatSolver.NET
{
    public class MinisatSolver : IMinisatSolver
    {
        private List<string> _names = new List<string>();
        private Dictionary<string, int> _indexes = new Dictionary<string, int>();
        // A literal is index + 1, negated for a negative literal.
        private List<int[]> _clauses = new List<int[]>();
        private bool _ok = true;
        private Dictionary<string, bool> _model;
        private Dictionary<string, bool> _conflict = new Dictionary<string, bool>();

        public bool AddClause(IEnumerable<KeyValuePair<string, bool>> clause)
        {
            var literals = clause.Select(literal => literal.Value ? Index(literal.Key) + 1 : -(Index(literal.Key) + 1)).Distinct().ToArray();
            if (literals.Length == 0)
            {
                _ok = false;
            }
            else if (!literals.Any(literal => literals.Contains(-literal)))
            {
                _clauses.Add(literals);
            }
            return _ok;
        }

        public bool AddSingleClause(string var, bool value) => AddClause(new[] { new KeyValuePair<string, bool>(var, value) });

        public void Clean()
        {
            _names = new List<string>();
            _indexes = new Dictionary<string, int>();
            _clauses = new List<int[]>();
            _ok = true;
            _model = null;
        }

        public IMinisatSolver Clone()
        {
            var clone = new MinisatSolver();
            clone.Restore(new Snapshot(this));
            return clone;
        }

        public void ConfictClause(out Dictionary<string, bool> clause) => clause = new Dictionary<string, bool>(_conflict);

        public ISolverStateSnapshot CreateStateSnapshot() => new Snapshot(this);

        public void SetStateSnapshot(ISolverStateSnapshot state) => Restore((Snapshot)state);

        public bool FindAllDecisions(out List<Dictionary<string, bool>> decisions) => FindDecisions(out decisions, int.MaxValue);

        public bool FindDecisions(out List<Dictionary<string, bool>> decisions, int countDecisions)
        {
            decisions = new List<Dictionary<string, bool>>();
            var state = new Snapshot(this);
            try
            {
                while (decisions.Count < countDecisions && Solve())
                {
                    decisions.Add(_model);
                    if (_model.Count == 0 || !AddClause(_model.Select(value => new KeyValuePair<string, bool>(value.Key, !value.Value))))
                    {
                        break;
                    }
                }
            }
            finally
            {
                Restore(state);
            }
            return decisions.Count > 0;
        }

        public bool PartialSolve(IEnumerable<KeyValuePair<string, bool>> clause, out Dictionary<string, bool> result)
        {
            var assumptions = clause.ToList();
            var state = new Snapshot(this);
            assumptions.ForEach(literal => AddSingleClause(literal.Key, literal.Value));
            var solved = Solve();
            Restore(state);
            _conflict = solved ? new Dictionary<string, bool>() : assumptions.GroupBy(literal => literal.Key).ToDictionary(group => group.Key, group => group.First().Value);
            result = solved ? _model : null;
            return solved;
        }

        public bool Results(out Dictionary<string, bool> stringArray)
        {
            stringArray = _model == null ? null : new Dictionary<string, bool>(_model);
            return _model != null;
        }

        public bool Results(IList<string> selectListOfStrings, out Dictionary<string, bool> stringArray)
        {
            stringArray = _model == null ? null : selectListOfStrings.Distinct().ToDictionary(name => name, name => _model.TryGetValue(name, out var value) && value);
            return _model != null;
        }

        public bool Simplify() => _ok && Propagate(new sbyte[_names.Count], new List<int>());

        public bool Solve()
        {
            _model = null;
            var assignment = new sbyte[_names.Count];
            if (!_ok || !Search(assignment))
            {
                return false;
            }
            _model = new Dictionary<string, bool>();
            for (var i = 0; i < _names.Count; i++)
            {
                _model[_names[i]] = assignment[i] > 0;
            }
            return true;
        }

        public void Dispose()
        {
        }

        private int Index(string name)
        {
            if (!_indexes.TryGetValue(name, out var index))
            {
                index = _names.Count;
                _names.Add(name);
                _indexes[name] = index;
            }
            return index;
        }

        private static sbyte Value(sbyte[] assignment, int literal) => (sbyte)(literal > 0 ? assignment[literal - 1] : -assignment[-literal - 1]);

        private bool Search(sbyte[] assignment)
        {
            var trail = new List<int>();
            if (Propagate(assignment, trail))
            {
                var open = _clauses.FirstOrDefault(clause => !clause.Any(literal => Value(assignment, literal) > 0));
                if (open == null)
                {
                    return true;
                }
                var variable = Math.Abs(open.First(literal => Value(assignment, literal) == 0)) - 1;
                foreach (sbyte value in new sbyte[] { -1, 1 })
                {
                    assignment[variable] = value;
                    if (Search(assignment))
                    {
                        return true;
                    }
                }
                assignment[variable] = 0;
            }
            trail.ForEach(variable => assignment[variable] = 0);
            return false;
        }

        /// <summary>Assigns the literal left in each unit clause; false on a clause with every literal false.</summary>
        private bool Propagate(sbyte[] assignment, List<int> trail)
        {
            for (var changed = true; changed;)
            {
                changed = false;
                foreach (var clause in _clauses)
                {
                    int unassigned = 0, last = 0;
                    var satisfied = false;
                    foreach (var literal in clause)
                    {
                        var value = Value(assignment, literal);
                        if (value > 0)
                        {
                            satisfied = true;
                            break;
                        }
                        if (value == 0)
                        {
                            unassigned++;
                            last = literal;
                        }
                    }
                    if (satisfied || unassigned > 1)
                    {
                        continue;
                    }
                    if (unassigned == 0)
                    {
                        return false;
                    }
                    assignment[Math.Abs(last) - 1] = (sbyte)(last > 0 ? 1 : -1);
                    trail.Add(Math.Abs(last) - 1);
                    changed = true;
                }
            }
            return true;
        }

        private void Restore(Snapshot state)
        {
            _names = new List<string>(state.Names);
            _indexes = _names.Select((name, index) => (name, index)).ToDictionary(pair => pair.name, pair => pair.index);
            _clauses = new List<int[]>(state.Clauses);
            _ok = state.Ok;
            _model = null;
        }

        private sealed class Snapshot : ISolverStateSnapshot
        {
            internal readonly List<string> Names;
            internal readonly List<int[]> Clauses;
            internal readonly bool Ok;

            internal Snapshot(MinisatSolver solver)
            {
                Names = new List<string>(solver._names);
                Clauses = new List<int[]>(solver._clauses);
                Ok = solver._ok;
            }

            public void Dispose()
            {
            }
        }
    }
}

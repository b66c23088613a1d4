/*
 * Pairs an inner solver snapshot with its own copy of the service id set, so SatSolver can restore
 * both together; Dispose releases the inner snapshot and clears both references.
 */
using System.Collections.Generic;
using MinisatSolver.NET;

namespace Aras.Server.Configurator
{
  internal sealed class SatSolverStateSnapshot : ISolverStateSnapshot
  {
    internal ISolverStateSnapshot SolverStateSnapshot { get; private set; }

    internal HashSet<string> ComplementaryTermBooleanIds { get; private set; }

    internal SatSolverStateSnapshot(ISolverStateSnapshot solverStateSnapshot, HashSet<string> complementaryTermBooleanIds)
    {
      SolverStateSnapshot = solverStateSnapshot;
      ComplementaryTermBooleanIds = complementaryTermBooleanIds;
    }

    public void Dispose()
    {
      SolverStateSnapshot?.Dispose();
      SolverStateSnapshot = null;
      ComplementaryTermBooleanIds = null;
    }
  }
}

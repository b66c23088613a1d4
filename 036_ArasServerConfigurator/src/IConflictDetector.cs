/*
 * Contract for a disposable component that takes a configurator expression and returns a sequence
 * of groups of clause sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Aras.Server.Core;
using Aras.Server.Core.Configurator;
using MinisatSolver.NET;

namespace Aras.Server.Configurator
{
    internal interface IConflictDetector : IDisposable
    {
        IEnumerable<IEnumerable<ClauseSource>> GetConflicts(
            ExpressionBase expression);
    }
}

/*
 * Disposable solver whose Init takes an expression and returns an IExpressionSolver.
 */
using System;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal interface IExpressionSolver : ISolver, IDisposable
    {
        IExpressionSolver Init(ExpressionBase expression);
    }
}

/*
 * Evaluates a sequence of environment attribute descriptions and returns the evaluated results as
 * a read-only collection.
 */
using System.Collections.Generic;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl
{
    internal interface IEnvironmentAttributeEvaluator
    {
        IReadOnlyCollection<EvaluatedEnvironmentAttribute> Execute(IEnumerable<EnvironmentAttributeInfo> attributes);
    }
}

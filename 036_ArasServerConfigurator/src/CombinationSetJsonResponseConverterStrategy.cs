/*
 * Fixes the JSON response strategy to plain sequences of expression terms, adding no behavior.
 */
using System.Collections.Generic;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class CombinationSetJsonResponseConverterStrategy :
JsonResponseConverterStrategy<IEnumerable<ExpressionTerm>>
    {
    }
}

/*
 * Reads the qry_MaxExecutionPathLevel server variable as an invariant-culture integer, with "64"
 * as the fallback text.
 */
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

#nullable enable
namespace Aras.QueryBuilder.Export
{
    public static class Constants
    {
        private const string MaxExecutionPathLevelVariableName = "qry_MaxExecutionPathLevel";

        internal static int GetMaxExecutionPathLevel(IInnovatorVariables variables)
	    {
		    const int defaultMaxExecutionPathLevel = 1024;
            const string defaultMaxExecutionPathLevelString = "64";
            const int unlimitedMaxExecutionPathLevel = -1;

            // int.Parse throws on text that is not numeric.
            int maxExecutionPathLevel = int.Parse(variables.GetVariableValue(MaxExecutionPathLevelVariableName, defaultMaxExecutionPathLevelString), NumberFormatInfo.InvariantInfo);

            // For example, 10 stays 10 and -1 becomes 1024; other negative values pass through
            // unchanged.
            return maxExecutionPathLevel != unlimitedMaxExecutionPathLevel ? maxExecutionPathLevel : defaultMaxExecutionPathLevel;
	    }
    }
}

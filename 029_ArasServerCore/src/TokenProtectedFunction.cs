/*
 * Renders a [tokenprotected] table-valued SQL function for the instance data after it passes
 * through GetSafeDbObjectName. The function's body returns every row of the [innovator] object of
 * the same name, but only when the token passed in equals [protected].[getProtectionToken]().
 */
using System.Globalization;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core
{
    internal class TokenProtectedFunction
    {
        private const string TokenProtectedFunctionTemplate =
            "FUNCTION [tokenprotected].{0}\r\n(\r\n\t@accessToken CHAR(32)\r\n)\r\nRETURNS TABLE\r\nAS\r\nRETURN\r\n(\r\n\t{1}\r\n)";
        private const string DefaultTokenProtectedFunctionBodyTemplate =
            "SELECT *\r\nFROM [innovator].{0}\r\nWHERE ISNULL(@accessToken, '') = [protected].[getProtectionToken]()";

        internal string InstanceData { get; }

        internal TokenProtectedFunction(string instanceData)
        {
            this.InstanceData = instanceData;
        }

        internal string ToSqlNotation()
        {
            string instanceData = SqlQueryHelper.GetSafeDbObjectName(this.InstanceData);
            // The one converted name fills both the FROM target and the function name, so for name
            // n the output is FUNCTION [tokenprotected].n selecting from [innovator].n.
            string functionBody = string.Format(CultureInfo.InvariantCulture, DefaultTokenProtectedFunctionBodyTemplate, instanceData);
            string sqlStatement = string.Format(CultureInfo.InvariantCulture, TokenProtectedFunctionTemplate, instanceData, functionBody);
            return sqlStatement;
        }
    }
}

using System.Collections.Generic;

namespace Aras.Server.Core.DBClasses
{
    /// <summary>The SQL functions of a database schema: their definitions, and dropping one.</summary>
    internal interface ISqlFunctionHelper
    {
        /// <summary>The definition (its CREATE statement) of each function of the schema, by function name in any case.</summary>
        Dictionary<string, string> GetFunctionStatementMap(string schemaName);

        /// <summary>Drops the function; a missing one is an error only with throwExceptionIfNotExists.</summary>
        void DropSqlFunction(string schemaName, string functionName, bool throwExceptionIfNotExists);
    }
}

/*
 * Lists and drops the SQL functions of one schema, using the SQL Server catalog views for the list
 * and a DROP FUNCTION statement for removal, both run through the database's InnDatabase.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.DBClasses
{
    /// <summary>Reads and drops SQL functions through the database's catalog views.</summary>
    internal class SqlFunctionHelper : ISqlFunctionHelper
    {
        private const string FunctionStatementsQuery =
            "SELECT o.[name], m.[definition]\r\n" +
            "FROM [sys].[sql_modules] m\r\n" +
            "INNER JOIN [sys].[objects] o ON o.[object_id] = m.[object_id]\r\n" +
            "WHERE SCHEMA_NAME(o.[schema_id]) = @schema AND o.[type] IN ('FN', 'IF', 'TF')";

        private readonly IDatabase _database;

        public SqlFunctionHelper(IDatabase database)
        {
            _database = database;
        }

        public Dictionary<string, string> GetFunctionStatementMap(string schemaName)
        {
            var parameters = new InnovatorDBCommandParameterCollection { { "@schema", InnovatorDataType.String, schemaName } };
            // Function names become keys ignoring case, so two names that differ only in case
            // would make ToDictionary throw. A schema with no functions gives an empty map.
            return _database.InnDatabase.ExecuteSelectCommand(FunctionStatementsQuery, parameters).Enumerate()
                .ToDictionary(r => r.GetValue<string>("name"), r => r.GetValue<string>("definition"), StringComparer.OrdinalIgnoreCase);
        }

        public void DropSqlFunction(string schemaName, string functionName, bool throwExceptionIfNotExists)
        {
            // With the flag off, IF EXISTS turns a missing function into a no-op; with it on, the
            // database reports an error for a missing function. The schema and function names pass
            // through SqlQueryHelper before they are joined into the statement.
            _database.InnDatabase.ExecuteSQL((throwExceptionIfNotExists ? "DROP FUNCTION " : "DROP FUNCTION IF EXISTS ")
                + SqlQueryHelper.GetSafeDbObjNameWithSchemaName(schemaName, functionName));
        }
    }
}

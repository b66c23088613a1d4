using System.Linq;

namespace Aras.Server.Core.DBClasses.SqlModule
{
    /// <summary>
    /// The modules of the innovator schema that check the function protection token
    /// ([protected].[getProtectionToken]): after the token function is made again, each is
    /// refreshed so it binds to the new one.
    /// </summary>
    internal abstract class TokenProtectedInternalSqlModule
    {
        private const string DependentModulesQuery =
            "SELECT DISTINCT o.[name]\r\n" +
            "FROM [sys].[sql_expression_dependencies] d\r\n" +
            "INNER JOIN [sys].[objects] o ON o.[object_id] = d.[referencing_id]\r\n" +
            "WHERE d.[referenced_schema_name] = 'protected' AND d.[referenced_entity_name] = 'getProtectionToken'\r\n" +
            "\tAND SCHEMA_NAME(o.[schema_id]) = 'innovator' AND o.[type] IN ({0})";

        private readonly IDatabase _database;

        protected TokenProtectedInternalSqlModule(IDatabase database)
        {
            _database = database;
        }

        /// <summary>The object types of the modules, as a SQL list of type codes.</summary>
        protected abstract string ModuleTypes { get; }

        public void Rebuild()
        {
            var innovatorDatabase = _database.InnDatabase;
            var names = innovatorDatabase.ExecuteSelectCommand(string.Format(System.Globalization.CultureInfo.InvariantCulture, DependentModulesQuery, ModuleTypes))
                .Enumerate()
                .Select(r => r.GetValue<string>("name"))
                .ToList();
            foreach (var name in names)
            {
                var parameters = new InnovatorDBCommandParameterCollection
                {
                    { "@name", InnovatorDataType.String, SqlQueryHelper.GetSafeDbObjNameWithSchemaName("innovator", name) },
                };
                innovatorDatabase.ExecuteSQL("EXEC sp_refreshsqlmodule @name", parameters);
            }
        }
    }

    /// <summary>The token-protected T-SQL procedures and functions.</summary>
    internal sealed class TokenProtectedUnmanagedInternalSqlModule : TokenProtectedInternalSqlModule
    {
        public TokenProtectedUnmanagedInternalSqlModule(IDatabase database) : base(database)
        {
        }

        protected override string ModuleTypes => "'P', 'FN', 'IF', 'TF'";
    }

    /// <summary>The token-protected CLR procedures and functions.</summary>
    internal sealed class TokenProtectedManagedInternalSqlModule : TokenProtectedInternalSqlModule
    {
        public TokenProtectedManagedInternalSqlModule(IDatabase database) : base(database)
        {
        }

        protected override string ModuleTypes => "'PC', 'FS', 'FT'";
    }
}

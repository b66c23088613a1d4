// Part of the SQL Server stand-in: the functions, procedures and table types the T-SQL creates,
// and the catalog views (INFORMATION_SCHEMA, sys) built over SQLite's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerOnSqlite
{
	/// <summary>One function, procedure or table type, kept as the T-SQL that created it.</summary>
	internal sealed class Module
	{
		private TSqlFragment _statement;

		public Module(string schema, string name, string type, string definition)
		{
			Schema = schema;
			Name = name;
			Type = type;
			Definition = definition;
		}

		public string Schema { get; }
		public string Name { get; }
		/// <summary>As sys.objects gives it: IF inline table function, TF multi-statement table function, FN scalar function, P procedure, TT table type.</summary>
		public string Type { get; }
		public string Definition { get; }

		/// <summary>The CREATE/ALTER statement, parsed once.</summary>
		public TSqlFragment Statement => _statement ??= TSqlTranslator.ParseStatement(Definition);

		public IList<ProcedureParameter> Parameters => Statement switch
		{
			FunctionStatementBody f => f.Parameters,
			ProcedureStatementBody p => p.Parameters,
			_ => Array.Empty<ProcedureParameter>(),
		};
	}

	internal sealed class Catalog
	{
		private readonly Dictionary<string, Module> _modules;

		private Catalog(Dictionary<string, Module> modules, string stamp)
		{
			_modules = modules;
			Stamp = stamp;
		}

		/// <summary>Changes whenever a module is created, altered or dropped.</summary>
		public string Stamp { get; }

		public static string Key(string schema, string name) => (schema + "." + name).ToLowerInvariant();

		/// <summary>The module of that name; without a schema, the innovator schema's.</summary>
		public Module Find(string schema, string name) =>
			_modules.TryGetValue(Key(string.IsNullOrEmpty(schema) || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? "innovator" : schema, name), out var module) ? module : null;

		public static Catalog Load(SqliteConnection connection)
		{
			var modules = new Dictionary<string, Module>();
			var stamp = new System.Text.StringBuilder();
			using var command = new SqliteCommand("SELECT schema_name, name, type, definition, modify_date FROM main.sys_modules", connection, (connection as TSqlConnection)?.ActiveTransaction);
			using var reader = command.ExecuteReader();
			while (reader.Read())
			{
				var module = new Module(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetString(3));
				modules[Key(module.Schema, module.Name)] = module;
				stamp.Append(module.Schema).Append('.').Append(module.Name).Append(reader.GetString(4)).Append(module.Definition.Length).Append(';');
			}
			return new Catalog(modules, TSqlTranslator.Hash(stamp.ToString()));
		}

		public const string TableSql = @"CREATE TABLE IF NOT EXISTS main.sys_modules (schema_name TEXT COLLATE NOCASE NOT NULL, name TEXT COLLATE NOCASE NOT NULL,
  type TEXT NOT NULL, definition TEXT NOT NULL, create_date TEXT NOT NULL, modify_date TEXT NOT NULL, PRIMARY KEY (schema_name, name));";

		/// <summary>The catalog views, as temporary views of each connection.</summary>
		public static string ViewsSql { get; } = BuildViews();

		private static string BuildViews()
		{
			string Union(Func<string, string> perSchema) => string.Join("\nUNION ALL ", TSqlConnection.Schemas.Select(perSchema));
			string tables = Union(s => $"SELECT '{s}' AS schema_name, name, type, sql FROM \"{s}\".sqlite_master");
			string columns = Union(s => $"SELECT '{s}' AS schema_name, m.name AS table_name, c.* FROM \"{s}\".sqlite_master m JOIN pragma_table_info(m.name, '{s}') c WHERE m.type IN ('table', 'view')");
			const string baseType = "lower(trim(CASE WHEN instr(c.type, '(') > 0 THEN substr(c.type, 1, instr(c.type, '(') - 1) ELSE c.type END))";
			const string length = "CASE WHEN instr(c.type, '(') > 0 AND lower(c.type) LIKE '%char%' THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS INTEGER) END";
			// Unlike SQL Server's views, object_id and schema_id here are lower-case text
			// (schema.name and the schema name) rather than integers. Tables and views have NULL
			// create and modify dates. TABLE_CONSTRAINTS lists only unique indexes, each as
			// UNIQUE, with no primary keys, foreign keys or checks. ROUTINE_COLUMNS gives NULL
			// column names. sql_expression_dependencies pairs two modules whenever one's name
			// occurs anywhere in the other's definition text, not from parsed references.
			return $@"
CREATE TEMP VIEW ""sys.objects"" AS
SELECT lower(schema_name || '.' || name) AS object_id, name COLLATE NOCASE AS name, schema_name COLLATE NOCASE AS schema_name, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type, NULL AS create_date, NULL AS modify_date, schema_name COLLATE NOCASE AS schema_id
FROM ({tables}) WHERE type IN ('table', 'view')
UNION ALL SELECT lower('temp.' || name), name, 'temp', 'U', NULL, NULL, 'temp' FROM temp.sqlite_master WHERE type = 'table'
UNION ALL SELECT lower(schema_name || '.' || name), name, schema_name, type, create_date, modify_date, schema_name FROM main.sys_modules;
CREATE TEMP VIEW ""sys.sql_modules"" AS
SELECT lower(schema_name || '.' || name) AS object_id, definition FROM main.sys_modules;
CREATE TEMP VIEW ""sys.sql_expression_dependencies"" AS
SELECT lower(m.schema_name || '.' || m.name) AS referencing_id, r.schema_name COLLATE NOCASE AS referenced_schema_name, r.name COLLATE NOCASE AS referenced_entity_name
FROM main.sys_modules m JOIN main.sys_modules r ON NOT (m.schema_name = r.schema_name AND m.name = r.name) AND instr(lower(m.definition), lower(r.name)) > 0;
CREATE TEMP VIEW ""sys.columns"" AS
SELECT lower(c.schema_name || '.' || c.table_name) AS object_id, c.name COLLATE NOCASE AS name, c.cid + 1 AS column_id, 1 - c.""notnull"" AS is_nullable FROM ({columns}) c;
CREATE TEMP VIEW ""INFORMATION_SCHEMA.TABLES"" AS
SELECT 'innovator' AS TABLE_CATALOG, schema_name COLLATE NOCASE AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE
FROM ({tables}) WHERE type IN ('table', 'view');
CREATE TEMP VIEW ""INFORMATION_SCHEMA.COLUMNS"" AS
SELECT 'innovator' AS TABLE_CATALOG, c.schema_name COLLATE NOCASE AS TABLE_SCHEMA, c.table_name COLLATE NOCASE AS TABLE_NAME, c.name COLLATE NOCASE AS COLUMN_NAME,
  c.cid + 1 AS ORDINAL_POSITION, c.dflt_value AS COLUMN_DEFAULT, CASE WHEN c.""notnull"" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
  {baseType} AS DATA_TYPE, {length} AS CHARACTER_MAXIMUM_LENGTH
FROM ({columns}) c;
CREATE TEMP VIEW ""INFORMATION_SCHEMA.TABLE_CONSTRAINTS"" AS
SELECT 'innovator' AS CONSTRAINT_CATALOG, schema_name COLLATE NOCASE AS CONSTRAINT_SCHEMA, name COLLATE NOCASE AS CONSTRAINT_NAME, schema_name COLLATE NOCASE AS TABLE_SCHEMA,
  tbl_name COLLATE NOCASE AS TABLE_NAME, 'UNIQUE' AS CONSTRAINT_TYPE
FROM ({Union(s => $"SELECT '{s}' AS schema_name, name, tbl_name, sql FROM \"{s}\".sqlite_master WHERE type = 'index'")}) WHERE sql LIKE 'CREATE UNIQUE INDEX%';
CREATE TEMP VIEW ""INFORMATION_SCHEMA.ROUTINES"" AS
SELECT 'innovator' AS ROUTINE_CATALOG, schema_name AS ROUTINE_SCHEMA, name AS ROUTINE_NAME, CASE type WHEN 'P' THEN 'PROCEDURE' ELSE 'FUNCTION' END AS ROUTINE_TYPE, definition AS ROUTINE_DEFINITION
FROM main.sys_modules WHERE type <> 'TT';
CREATE TEMP VIEW ""INFORMATION_SCHEMA.ROUTINE_COLUMNS"" AS
SELECT 'innovator' AS TABLE_CATALOG, schema_name AS TABLE_SCHEMA, name AS TABLE_NAME, NULL AS COLUMN_NAME FROM main.sys_modules WHERE type IN ('IF', 'TF');";
		}
	}
}

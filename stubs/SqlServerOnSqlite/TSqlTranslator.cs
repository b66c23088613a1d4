// Part of the SQL Server stand-in: translates T-SQL into SQLite. The text is parsed by ScriptDom and
// written back token by token; the syntax tree only tells where a construct starts and ends, so a
// construct SQLite lacks is rewritten and every other token passes as it came.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerOnSqlite
{
	internal static class TSqlTranslator
	{
		private static readonly ConcurrentDictionary<string, List<Step>> Cache = new ConcurrentDictionary<string, List<Step>>(StringComparer.Ordinal);

		public static List<Step> Translate(TSqlConnection connection, string text, CommandType commandType, IReadOnlyDictionary<string, string[]> tableParameters)
		{
			Catalog catalog = connection.Catalog;
			string key = string.Concat(catalog.Stamp, "\u0001", commandType.ToString(), "\u0001",
				string.Join(";", tableParameters.OrderBy(p => p.Key).Select(p => p.Key + ":" + string.Join(",", p.Value))), "\u0001", text);
			if (Cache.TryGetValue(key, out var steps))
				return steps;
			if (Cache.Count > 10000)
				Cache.Clear();
			var context = new TranslationContext(catalog, tableParameters);
			if (commandType == CommandType.StoredProcedure)
				steps = Renderer.CompileProcedureCall(context, text);
			else
			{
				TSqlFragment script = Parse(text);
				steps = new Renderer(context, script, null).CompileScript((TSqlScript)script);
			}
			Cache[key] = steps;
			return steps;
		}

		public static TSqlFragment Parse(string text)
		{
			var parser = new TSql160Parser(true);
			TSqlFragment fragment = parser.Parse(new StringReader(text ?? string.Empty), out IList<ParseError> errors);
			if (errors.Count > 0)
				throw new SqliteException("Incorrect syntax: " + errors[0].Message + " (line " + errors[0].Line + ")", 1);
			return fragment;
		}

		/// <summary>The first statement of the text, as stored for a module.</summary>
		public static TSqlFragment ParseStatement(string text) =>
			((TSqlScript)Parse(text)).Batches.SelectMany(b => b.Statements).First();

		public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
	}

	internal sealed class TranslationContext
	{
		public TranslationContext(Catalog catalog, IReadOnlyDictionary<string, string[]> tableParameters)
		{
			Catalog = catalog;
			TableParameters = tableParameters;
		}

		public Catalog Catalog { get; }
		public IReadOnlyDictionary<string, string[]> TableParameters { get; }
	}
}

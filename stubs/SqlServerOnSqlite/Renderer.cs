// Part of the SQL Server stand-in: writes one parsed T-SQL text (a command, or a module's body with
// its parameters bound to the caller's arguments) as SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerOnSqlite
{
	/// <summary>A variable's replacement: the caller's argument, with the variables that argument names.</summary>
	internal sealed record Argument(string Text, IReadOnlyCollection<string> Variables);

	internal sealed partial class Renderer
	{
		private readonly TranslationContext _context;
		private readonly IList<TSqlParserToken> _tokens;
		private readonly Dictionary<int, List<TSqlFragment>> _starts = new Dictionary<int, List<TSqlFragment>>();
		private readonly IReadOnlyDictionary<string, Argument> _arguments;
		private readonly HashSet<TSqlFragment> _active = new HashSet<TSqlFragment>();
		private readonly Dictionary<string, List<string>> _applyColumns = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<QuerySpecification, string> _extraColumns = new Dictionary<QuerySpecification, string>();
		private HashSet<string> _variables = new HashSet<string>(StringComparer.Ordinal);
		/// <summary>The schema of the view being created, whose tables are named without it.</summary>
		private string _viewSchema;

		public Renderer(TranslationContext context, TSqlFragment root, IReadOnlyDictionary<string, Argument> arguments)
		{
			_context = context;
			_tokens = root.ScriptTokenStream;
			_arguments = arguments ?? new Dictionary<string, Argument>();
			var collector = new Collector();
			root.Accept(collector);
			foreach (TSqlFragment fragment in collector.Fragments)
			{
				// The parser starts EXISTS(...) at its parenthesis when no blank follows the keyword.
				if (fragment is ExistsPredicate && _tokens[fragment.FirstTokenIndex].TokenType != TSqlTokenType.Exists)
					fragment.FirstTokenIndex = Enumerable.Range(0, fragment.FirstTokenIndex).Last(i => _tokens[i].TokenType == TSqlTokenType.Exists);
				if (!_starts.TryGetValue(fragment.FirstTokenIndex, out var list))
					_starts[fragment.FirstTokenIndex] = list = new List<TSqlFragment>();
				list.Add(fragment);
				if (fragment is UnqualifiedJoin { UnqualifiedJoinType: UnqualifiedJoinType.CrossApply or UnqualifiedJoinType.OuterApply } apply)
					_applyColumns[AliasOf(apply.SecondTableReference)] = ColumnsOf(apply.SecondTableReference);
			}
			foreach (var list in _starts.Values)
				list.Sort((a, b) => b.LastTokenIndex.CompareTo(a.LastTokenIndex));
		}

		private sealed class Collector : TSqlFragmentVisitor
		{
			public List<TSqlFragment> Fragments { get; } = new List<TSqlFragment>();

			public override void Visit(TSqlFragment node)
			{
				if (node.FirstTokenIndex >= 0)
					Fragments.Add(node);
			}
		}

		public static SqliteException NotSupported(string what) =>
			new SqliteException("The SQL Server stand-in does not support " + what + ".", 1);

		#region Rendering

		/// <summary>The fragment as SQLite.</summary>
		private string R(TSqlFragment fragment)
		{
			if (fragment == null)
				return string.Empty;
			if (IsCustom(fragment) && _active.Add(fragment))
			{
				try
				{
					return Custom(fragment);
				}
				finally
				{
					_active.Remove(fragment);
				}
			}
			return Range(fragment.FirstTokenIndex, fragment.LastTokenIndex);
		}

		/// <summary>The tokens from..to, each construct inside written by its own rule.</summary>
		private string Range(int from, int to)
		{
			var sb = new StringBuilder();
			for (int i = from; i <= to; i++)
			{
				TSqlFragment inner = null;
				if (_starts.TryGetValue(i, out var list))
					inner = list.FirstOrDefault(f => f.LastTokenIndex <= to && !_active.Contains(f) && IsCustom(f));
				if (inner != null)
				{
					sb.Append(R(inner));
					i = inner.LastTokenIndex;
				}
				else
					sb.Append(Token(i));
			}
			return sb.ToString();
		}

		private string Token(int index)
		{
			TSqlParserToken token = _tokens[index];
			switch (token.TokenType)
			{
				case TSqlTokenType.UnicodeStringLiteral:
					return token.Text.Substring(1);
				case TSqlTokenType.Variable:
					return Variable(token.Text);
				case TSqlTokenType.QuotedIdentifier:
					return Quote(Unbracket(token.Text));
				case TSqlTokenType.SingleLineComment:
				case TSqlTokenType.MultilineComment:
					return " ";
				case TSqlTokenType.Identifier when PreviousToken(index) == TSqlTokenType.Collate:
					return Collation(token.Text);
				case TSqlTokenType.HexLiteral:
					return "X'" + token.Text.Substring(2) + "'";
				default:
					return token.Text;
			}
		}

		private string Variable(string name)
		{
			string key = name.ToLowerInvariant();
			if (_arguments.TryGetValue(key, out Argument argument))
			{
				_variables.UnionWith(argument.Variables);
				return "(" + argument.Text + ")";
			}
			_variables.Add(key);
			return key;
		}

		private TSqlTokenType PreviousToken(int index)
		{
			for (int i = index - 1; i >= 0; i--)
				if (_tokens[i].TokenType != TSqlTokenType.WhiteSpace && _tokens[i].TokenType != TSqlTokenType.SingleLineComment && _tokens[i].TokenType != TSqlTokenType.MultilineComment)
					return _tokens[i].TokenType;
			return TSqlTokenType.None;
		}

		private static string Unbracket(string text) =>
			text.StartsWith("[", StringComparison.Ordinal) ? text.Substring(1, text.Length - 2).Replace("]]", "]")
			: text.StartsWith("\"", StringComparison.Ordinal) ? text.Substring(1, text.Length - 2).Replace("\"\"", "\"")
			: text;

		public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

		/// <summary>SQL Server's default collation ignores case; a binary or case-sensitive one does not.</summary>
		private static string Collation(string name)
		{
			// Only the binary and case-sensitive markers are read. Every other collation, such as
			// Latin1_General_CI_AS, becomes NOCASE. That loses the accent sensitivity and other
			// collation options SQL Server honours, and NOCASE folds only ASCII letters.
			string lower = name.ToLowerInvariant();
			return lower.Contains("_bin") || lower.Contains("_cs_") ? "BINARY" : "NOCASE";
		}

		private string Literal(string text) => "'" + text.Replace("'", "''") + "'";

		#endregion

		#region Rules

		private bool IsCustom(TSqlFragment fragment)
		{
			switch (fragment)
			{
				case Identifier:
				case SchemaObjectName:
				case NamedTableReference:
				case SchemaObjectFunctionTableReference:
				case GlobalFunctionTableReference:
				case VariableTableReference:
				case InlineDerivedTable:
				case QuerySpecification:
				case BinaryQueryExpression:
				case QueryParenthesisExpression:
				case FunctionCall:
				case LeftFunctionCall:
				case RightFunctionCall:
				case CastCall:
				case ConvertCall:
				case TryCastCall:
				case TryConvertCall:
				case ParameterlessCall:
				case GlobalVariableExpression:
				case AtTimeZoneCall:
					return true;
				case UnqualifiedJoin join:
					return join.UnqualifiedJoinType != UnqualifiedJoinType.CrossJoin;
				case SelectScalarExpression element:
					return element.ColumnName != null ? element.ColumnName.FirstTokenIndex < element.Expression.FirstTokenIndex
						: element.Expression is ColumnReferenceExpression reference && ApplyColumn(reference.MultiPartIdentifier) != null;
				case SelectSetVariable:
					return true;
				case ColumnReferenceExpression column:
					return ApplyColumn(column.MultiPartIdentifier) != null || IsFunctionColumn(column.MultiPartIdentifier);
				case SelectStarExpression star:
					return star.Qualifier != null && _applyColumns.ContainsKey(star.Qualifier.Identifiers.Last().Value);
				case BinaryExpression binary:
					return binary.BinaryExpressionType == BinaryExpressionType.Add;
				default:
					return false;
			}
		}

		private string Custom(TSqlFragment fragment)
		{
			switch (fragment)
			{
				case Identifier identifier:
					return PreviousToken(identifier.FirstTokenIndex) == TSqlTokenType.Collate ? Collation(identifier.Value) : Quote(identifier.Value);
				case SchemaObjectName name:
					return TableName(name);
				case NamedTableReference table:
					return R(table.SchemaObject) + (table.Alias != null ? " AS " + R(table.Alias) : string.Empty);
				case SchemaObjectFunctionTableReference function:
					return "(" + TableFunction(function.SchemaObject.SchemaIdentifier?.Value, function.SchemaObject.BaseIdentifier.Value, function.Parameters) + ") AS "
						+ Quote(function.Alias?.Value ?? function.SchemaObject.BaseIdentifier.Value);
				case GlobalFunctionTableReference function:
					return "(" + TableFunction(null, function.Name.Value, function.Parameters) + ") AS " + Quote(function.Alias?.Value ?? function.Name.Value);
				case VariableTableReference variable:
					return TableVariable(variable);
				case InlineDerivedTable values:
					return "(SELECT " + string.Join(", ", values.Columns.Select((c, i) => "column" + (i + 1) + " AS " + Quote(c.Value))) + " FROM (VALUES "
						+ string.Join(", ", values.RowValues.Select(R)) + ")) AS " + Quote(values.Alias.Value);
				case UnqualifiedJoin apply:
					return Apply(apply);
				case QuerySpecification query:
					return Query(query);
				case BinaryQueryExpression binary:
					return Binary(binary);
				case QueryParenthesisExpression parenthesis:
					return "SELECT * FROM (" + R(parenthesis.QueryExpression) + ")" + OrderAndLimit(parenthesis, null);
				case SelectScalarExpression element:
					return R(element.Expression) + " AS " + (element.ColumnName != null ? R(element.ColumnName)
						: Quote(ApplyColumn(((ColumnReferenceExpression)element.Expression).MultiPartIdentifier)));
				case SelectSetVariable variable:
					if (variable.AssignmentKind != AssignmentKind.Equals)
						throw NotSupported("compound assignment in SELECT");
					return R(variable.Expression);
				case ColumnReferenceExpression column when IsFunctionColumn(column.MultiPartIdentifier):
					return Quote(column.MultiPartIdentifier.Identifiers[1].Value) + "." + Quote(column.MultiPartIdentifier.Identifiers[2].Value);
				case ColumnReferenceExpression column:
					return JsonColumn(column.MultiPartIdentifier.Identifiers[column.MultiPartIdentifier.Count - 2].Value, column.MultiPartIdentifier.Identifiers.Last().Value)
						+ (column.Collation != null ? " COLLATE " + Collation(column.Collation.Value) : string.Empty);
				case SelectStarExpression star:
					string alias = star.Qualifier.Identifiers.Last().Value;
					return string.Join(", ", _applyColumns[alias].Select(c => JsonColumn(alias, c) + " AS " + Quote(c)));
				case BinaryExpression add:
					return Add(add);
				case FunctionCall call:
					return Function(call);
				case LeftFunctionCall left:
					return "tsql_left(" + string.Join(", ", left.Parameters.Select(R)) + ")";
				case RightFunctionCall right:
					return "tsql_right(" + string.Join(", ", right.Parameters.Select(R)) + ")";
				case CastCall cast:
					return Convert(cast.DataType, R(cast.Parameter), null, false);
				case TryCastCall cast:
					return Convert(cast.DataType, R(cast.Parameter), null, true);
				case ConvertCall convert:
					return Convert(convert.DataType, R(convert.Parameter), convert.Style, false);
				case TryConvertCall convert:
					return Convert(convert.DataType, R(convert.Parameter), convert.Style, true);
				case ParameterlessCall call:
					// CURRENT_TIMESTAMP maps to getdate(). Every other parameterless call, such as
					// CURRENT_USER, SESSION_USER, SYSTEM_USER or USER, becomes the fixed text
					// 'dbo' here, where SQL Server returns the current user or login name.
					return call.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "getdate()" : "'dbo'";
				case GlobalVariableExpression global:
					switch (global.Name.ToUpperInvariant())
					{
						// changes() counts only the rows changed by the last INSERT, UPDATE or
						// DELETE. SQL Server's @@ROWCOUNT also counts the rows a SELECT returned.
						case "@@ROWCOUNT": return "changes()";
						case "@@IDENTITY": return "last_insert_rowid()";
						// Fixed values: @@TRANCOUNT and @@ERROR are always 0 here, and @@SPID is
						// always 1. SQL Server reports the open transactions, the last statement's
						// error number and the session's id.
						case "@@TRANCOUNT": case "@@ERROR": return "0";
						case "@@SPID": return "1";
						default: throw NotSupported(global.Name);
					}
				case AtTimeZoneCall zone:
					return "at_time_zone(" + R(zone.DateValue) + ", " + R(zone.TimeZone) + ")";
				default:
					throw new InvalidOperationException(fragment.GetType().Name);
			}
		}

		/// <summary>
		/// A table's name: a #temporary table is in SQLite's temp schema, the catalog views
		/// (sys.*, INFORMATION_SCHEMA.*) are temporary views, a name with no schema or dbo is
		/// looked up in the attached schemas; a view's own schema is not named inside it.
		/// </summary>
		private string TableName(SchemaObjectName name)
		{
			string baseName = name.BaseIdentifier.Value;
			string schema = name.SchemaIdentifier?.Value;
			if (baseName.StartsWith("#", StringComparison.Ordinal))
				return "temp." + Quote(baseName);
			if (schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase))
				return Quote(baseName);
			if (schema.Equals("sys", StringComparison.OrdinalIgnoreCase) || schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
				return "temp." + Quote(schema + "." + baseName);
			if (schema.Equals(_viewSchema, StringComparison.OrdinalIgnoreCase))
				return Quote(baseName);
			return Quote(schema.ToLowerInvariant()) + "." + Quote(baseName);
		}

		/// <summary>The schema a table, index or module is in: innovator when none is named.</summary>
		private static string SchemaOf(SchemaObjectName name) =>
			name.BaseIdentifier.Value.StartsWith("#", StringComparison.Ordinal) ? "temp"
			: name.SchemaIdentifier == null || name.SchemaIdentifier.Value.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? "innovator"
			: name.SchemaIdentifier.Value.ToLowerInvariant();

		private string Query(QuerySpecification query)
		{
			var sb = new StringBuilder("SELECT ");
			if (query.UniqueRowFilter == UniqueRowFilter.Distinct)
				sb.Append("DISTINCT ");
			var elements = query.SelectElements.Select(R).ToList();
			if (query.ForClause != null)
			{
				// FOR XML PATH('') over one unnamed column joins its values into one text.
				if (!(query.ForClause is XmlForClause xml) || xml.Options.Count != 1 || xml.Options[0].OptionKind != XmlForClauseOptions.Path
					|| !string.IsNullOrEmpty((xml.Options[0].Value as StringLiteral)?.Value) || query.SelectElements.Count != 1
					|| query.SelectElements[0] is not SelectScalarExpression { ColumnName: null } concatenated)
					throw NotSupported("FOR clauses other than FOR XML PATH('') over one unnamed column");
				// group_concat joins the values with no separator, as FOR XML PATH('') does.
				// Unlike SQL Server, it leaves characters such as & and < unescaped.
				elements[0] = "group_concat(" + R(concatenated.Expression) + ", '')";
			}
			if (_extraColumns.TryGetValue(query, out string extra))
				elements.Add(extra);
			sb.Append(string.Join(", ", elements));
			foreach (TSqlFragment clause in new TSqlFragment[] { query.FromClause, query.WhereClause, query.GroupByClause, query.HavingClause })
				if (clause != null)
					sb.Append(' ').Append(R(clause));
			sb.Append(OrderAndLimit(query, query.TopRowFilter));
			return sb.ToString();
		}

		private string OrderAndLimit(QueryExpression query, TopRowFilter top)
		{
			var sb = new StringBuilder();
			if (query.OrderByClause != null)
				sb.Append(' ').Append(R(query.OrderByClause));
			if (top != null)
			{
				// SQL Server's TOP n PERCENT and WITH TIES throw here. Any other TOP becomes a
				// plain LIMIT.
				if (top.Percent || top.WithTies)
					throw NotSupported("TOP ... PERCENT or WITH TIES");
				sb.Append(" LIMIT ").Append(R(top.Expression));
			}
			else if (query.OffsetClause != null)
				sb.Append(" LIMIT ").Append(query.OffsetClause.FetchExpression != null ? R(query.OffsetClause.FetchExpression) : "-1")
					.Append(" OFFSET ").Append(R(query.OffsetClause.OffsetExpression));
			return sb.ToString();
		}

		/// <summary>SQLite takes no ORDER BY, LIMIT or parentheses inside a UNION branch: such a branch becomes a subquery.</summary>
		private string Binary(BinaryQueryExpression binary)
		{
			string Branch(QueryExpression e) =>
				e is QueryParenthesisExpression p ? "SELECT * FROM (" + R(p.QueryExpression) + ")"
				: e is QuerySpecification q && (q.TopRowFilter != null || q.OrderByClause != null || q.OffsetClause != null) ? "SELECT * FROM (" + R(q) + ")"
				: R(e);
			string op = binary.BinaryQueryExpressionType switch
			{
				BinaryQueryExpressionType.Union => binary.All ? "UNION ALL" : "UNION",
				BinaryQueryExpressionType.Except => "EXCEPT",
				_ => "INTERSECT",
			};
			return Branch(binary.FirstQueryExpression) + " " + op + " " + Branch(binary.SecondQueryExpression) + OrderAndLimit(binary, null);
		}

		#endregion
	}
}

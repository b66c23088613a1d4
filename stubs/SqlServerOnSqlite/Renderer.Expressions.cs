// Part of the SQL Server stand-in: table functions, APPLY, and the T-SQL functions and operators
// that SQLite spells otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerOnSqlite
{
	internal sealed partial class Renderer
	{
		#region Table functions and APPLY

		/// <summary>
		/// A table function's call as a query: the module's body with its parameters replaced by
		/// the call's arguments; STRING_SPLIT splits on the separator.
		/// </summary>
		private string TableFunction(string schema, string name, IList<ScalarExpression> parameters)
		{
			Module module = _context.Catalog.Find(schema, name);
			if (module == null)
			{
				if (schema == null && name.Equals("STRING_SPLIT", StringComparison.OrdinalIgnoreCase))
					return "SELECT value FROM json_each(string_split(" + string.Join(", ", parameters.Select(R)) + "))";
				throw new Microsoft.Data.Sqlite.SqliteException("Invalid object name '" + (schema == null ? name : schema + "." + name) + "'.", 1);
			}
			var body = (FunctionStatementBody)module.Statement;
			var renderer = new Renderer(_context, body, Bind(module, parameters));
			switch (body.ReturnType)
			{
				case SelectFunctionReturnType select:
					return renderer.Select(select.SelectStatement);
				case TableValuedFunctionReturnType table:
					return renderer.MultiStatementFunction(body, table);
				default:
					throw NotSupported("a scalar function in FROM");
			}
		}

		/// <summary>The module's parameters bound to the arguments, rendered here; a missing one takes its default.</summary>
		private Dictionary<string, Argument> Bind(Module module, IList<ScalarExpression> arguments)
		{
			var bound = new Dictionary<string, Argument>(StringComparer.Ordinal);
			var parameters = module.Parameters;
			for (int i = 0; i < parameters.Count; i++)
			{
				string name = parameters[i].VariableName.Value.ToLowerInvariant();
				// Arguments left off the end take their defaults here, while SQL Server requires
				// every function argument and uses DEFAULT for a default.
				ScalarExpression argument = i < arguments.Count && arguments[i] is not DefaultLiteral ? arguments[i] : null;
				bound[name] = argument != null ? Render(argument)
					: parameters[i].Value != null ? new Argument(new Renderer(_context, module.Statement, null).R(parameters[i].Value), Array.Empty<string>())
					: new Argument("NULL", Array.Empty<string>());
			}
			return bound;
		}

		/// <summary>The expression with the variables it names.</summary>
		private Argument Render(TSqlFragment fragment)
		{
			var outer = _variables;
			_variables = new HashSet<string>(StringComparer.Ordinal);
			try
			{
				string text = R(fragment);
				return new Argument(text, _variables.ToArray());
			}
			finally
			{
				outer.UnionWith(_variables);
				_variables = outer;
			}
		}

		/// <summary>
		/// A multi-statement table function whose body only inserts into its table under IF/ELSE:
		/// the union of its inserted queries, each under the conditions that lead to it.
		/// </summary>
		private string MultiStatementFunction(FunctionStatementBody body, TableValuedFunctionReturnType table)
		{
			string result = table.DeclareTableVariableBody.VariableName.Value.ToLowerInvariant();
			var columns = table.DeclareTableVariableBody.Definition.ColumnDefinitions.Select(c => Quote(c.ColumnIdentifier.Value)).ToList();
			var branches = new List<string>();
			bool Walk(IEnumerable<TSqlStatement> statements, string guard)
			{
				foreach (TSqlStatement statement in statements)
				{
					switch (statement)
					{
						case IfStatement condition:
							string test = "COALESCE((" + R(condition.Predicate) + "), 0)";
							Walk(new[] { condition.ThenStatement }, guard == null ? test : guard + " AND " + test);
							if (condition.ElseStatement != null)
								Walk(new[] { condition.ElseStatement }, (guard == null ? string.Empty : guard + " AND ") + "NOT " + test);
							break;
						case BeginEndBlockStatement block:
							if (!Walk(block.StatementList.Statements, guard))
								return false;
							break;
						case InsertStatement { InsertSpecification.Target: VariableTableReference target } insert
							when target.Variable.Name.Equals(result, StringComparison.OrdinalIgnoreCase) && insert.InsertSpecification.Columns.Count == 0:
							string source = insert.InsertSpecification.InsertSource switch
							{
								SelectInsertSource select => R(select.Select),
								ValuesInsertSource values when !values.IsDefaultValues => R(values),
								_ => throw NotSupported("this INSERT in a table function"),
							};
							branches.Add("SELECT * FROM (" + source + ")" + (guard == null ? string.Empty : " WHERE " + guard));
							break;
						case ReturnStatement:
							return false;
						default:
							throw NotSupported(statement.GetType().Name + " in a multi-statement table function");
					}
				}
				return true;
			}
			Walk(body.StatementList.Statements, null);
			string union = branches.Count == 0 ? "SELECT " + string.Join(", ", columns.Select(_ => "NULL")) + " WHERE 0" : string.Join(" UNION ALL ", branches);
			return "WITH \"__f\"(" + string.Join(", ", columns) + ") AS (" + union + ") SELECT * FROM \"__f\"";
		}

		/// <summary>A table-valued parameter (a DataTable, sent as JSON), or a table variable kept as a temporary table.</summary>
		private string TableVariable(VariableTableReference variable)
		{
			string name = variable.Variable.Name.ToLowerInvariant();
			string alias = Quote(variable.Alias?.Value ?? name.TrimStart('@'));
			if (_context.TableParameters.TryGetValue(name, out string[] columns))
			{
				_variables.Add(name);
				return "(SELECT " + string.Join(", ", columns.Select(c => JsonColumn("__r", c, false) + " AS " + Quote(c))) + " FROM json_each(" + name + ") AS \"__r\") AS " + alias;
			}
			return "temp." + Quote(name) + " AS " + alias;
		}

		/// <summary>
		/// SQLite has no lateral join. CROSS/OUTER APPLY joins json_each over the applied query's
		/// rows as JSON objects (its arguments may name the tables before it); the applied
		/// columns are then read back out of each object.
		/// </summary>
		private string Apply(UnqualifiedJoin apply)
		{
			bool outer = apply.UnqualifiedJoinType == UnqualifiedJoinType.OuterApply;
			string alias = AliasOf(apply.SecondTableReference);
			string query = apply.SecondTableReference switch
			{
				QueryDerivedTable derived => R(derived.QueryExpression),
				SchemaObjectFunctionTableReference function => TableFunction(function.SchemaObject.SchemaIdentifier?.Value, function.SchemaObject.BaseIdentifier.Value, function.Parameters),
				_ => throw NotSupported("APPLY of " + apply.SecondTableReference.GetType().Name),
			};
			string objects = string.Join(", ", _applyColumns[alias].Select(c => Literal(c.ToLowerInvariant()) + ", \"__s\"." + Quote(c)));
			// Applied rows pass through JSON, so a blob column makes SQLite's json_object raise an
			// error, where SQL Server's APPLY returns it.
			return R(apply.FirstTableReference) + (outer ? " LEFT JOIN " : " JOIN ")
				+ "json_each((SELECT json_group_array(json_object(" + objects + ")) FROM (" + query + ") AS \"__s\")) AS " + Quote(alias)
				+ (outer ? " ON 1" : string.Empty);
		}

		private static string AliasOf(TableReference reference) => reference switch
		{
			QueryDerivedTable derived => derived.Alias.Value,
			SchemaObjectFunctionTableReference function => function.Alias?.Value ?? function.SchemaObject.BaseIdentifier.Value,
			_ => throw NotSupported("APPLY of " + reference.GetType().Name),
		};

		private List<string> ColumnsOf(TableReference reference)
		{
			switch (reference)
			{
				case QueryDerivedTable derived:
					return derived.Columns.Count > 0 ? derived.Columns.Select(c => c.Value).ToList() : ColumnsOf(derived.QueryExpression);
				case SchemaObjectFunctionTableReference function:
					Module module = _context.Catalog.Find(function.SchemaObject.SchemaIdentifier?.Value, function.SchemaObject.BaseIdentifier.Value)
						?? throw new Microsoft.Data.Sqlite.SqliteException("Invalid object name '" + function.SchemaObject.BaseIdentifier.Value + "'.", 1);
					return ((FunctionStatementBody)module.Statement).ReturnType switch
					{
						SelectFunctionReturnType select => ColumnsOf(select.SelectStatement.QueryExpression),
						TableValuedFunctionReturnType table => table.DeclareTableVariableBody.Definition.ColumnDefinitions.Select(c => c.ColumnIdentifier.Value).ToList(),
						_ => throw NotSupported("APPLY of a scalar function"),
					};
				default:
					throw NotSupported("APPLY of " + reference.GetType().Name);
			}
		}

		private static List<string> ColumnsOf(QueryExpression query)
		{
			while (!(query is QuerySpecification))
				query = query is BinaryQueryExpression binary ? binary.FirstQueryExpression : ((QueryParenthesisExpression)query).QueryExpression;
			return ((QuerySpecification)query).SelectElements.Select(e => e switch
			{
				SelectScalarExpression { ColumnName: not null } named => named.ColumnName.Value,
				SelectScalarExpression { Expression: ColumnReferenceExpression column } => column.MultiPartIdentifier.Identifiers.Last().Value,
				_ => throw NotSupported("APPLY of a query with a * or unnamed column"),
			}).ToList();
		}

		/// <summary>The applied column a two-part name reads, or null.</summary>
		private string ApplyColumn(MultiPartIdentifier name)
		{
			if (name == null || name.Count < 2 || !_applyColumns.TryGetValue(name.Identifiers[name.Count - 2].Value, out var columns))
				return null;
			return columns.FirstOrDefault(c => c.Equals(name.Identifiers.Last().Value, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Whether a three-part name reads a column of a table function by its schema and name (its alias here is the name alone).</summary>
		private bool IsFunctionColumn(MultiPartIdentifier name) =>
			name?.Count == 3 && _context.Catalog.Find(name.Identifiers[0].Value, name.Identifiers[1].Value)?.Type is "IF" or "TF";

		private static string JsonColumn(string alias, string column, bool lower = true) =>
			"json_extract(" + Quote(alias) + ".value, '$.\"" + (lower ? column.ToLowerInvariant() : column).Replace("'", "''").Replace("\"", "\\\"") + "\"')";

		#endregion

		#region Functions and operators

		private string Function(FunctionCall call)
		{
			if (call.CallTarget is MultiPartIdentifierCallTarget target)
				return ScalarFunction(target.MultiPartIdentifier.Identifiers.Last().Value, call);
			if (call.CallTarget != null)
				throw NotSupported("methods of XML and other typed values");
			if (call.WithinGroupClause != null)
				throw NotSupported("WITHIN GROUP");
			string name = call.FunctionName.Value;
			var args = call.Parameters;
			string Args(int from = 0) => string.Join(", ", args.Skip(from).Select(R));
			switch (name.ToUpperInvariant())
			{
				case "ISNULL":
					// ifnull keeps the replacement's own type and length, while SQL Server's
					// ISNULL casts it to the first argument's type.
					return "ifnull(" + Args() + ")";
				case "LEN":
					return "length(rtrim(" + Args() + "))";
				case "DATALENGTH":
					// Counts characters for text, not bytes as SQL Server does, where an nvarchar
					// character takes two.
					return "length(" + Args() + ")";
				case "SUBSTRING":
					return "substr(" + Args() + ")";
				case "CHARINDEX":
					// A case-sensitive search is chosen only from a COLLATE written in an
					// argument, not from a column's own collation as in SQL Server.
					return (args.Any(IsBinaryCollated) ? "charindex_bin(" : "charindex(") + Args() + ")";
				case "DATEADD":
				case "DATEDIFF":
				case "DATEDIFF_BIG":
				case "DATEPART":
					string part = args[0] switch
					{
						IdentifierLiteral literal => literal.Value,
						ColumnReferenceExpression column => column.MultiPartIdentifier.Identifiers.Last().Value,
						StringLiteral text => text.Value,
						_ => throw NotSupported("this date part"),
					};
					return name.ToLowerInvariant().Replace("_big", string.Empty) + "(" + Literal(part) + ", " + Args(1) + ")";
				case "OBJECT_ID":
					// Gives the lower-case schema.name text rather than an integer id, and any
					// second argument (the object type) is ignored.
					return "(SELECT object_id FROM temp.\"sys.objects\" WHERE object_id = objname(" + R(args[0]) + "))";
				case "COUNT_BIG":
					name = "count";
					break;
				case "STRING_AGG":
					name = "group_concat";
					break;
				case "SCOPE_IDENTITY":
					return "last_insert_rowid()";
				case "DB_NAME":
					// Always 'innovator', whatever database id is passed.
					return "'innovator'";
				// A schema's id is its name here (sys.objects.schema_id).
				case "SCHEMA_NAME":
					return R(args[0]);
				default:
					if (_context.Catalog.Find(null, name) is { Type: "FN" })
						return ScalarFunction(null, call);
					break;
			}
			return name + "(" + (call.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : string.Empty) + Args() + ")"
				+ (call.OverClause != null ? " " + R(call.OverClause) : string.Empty);
		}

		private bool IsBinaryCollated(TSqlFragment argument)
		{
			for (int i = argument.FirstTokenIndex; i < argument.LastTokenIndex; i++)
				if (_tokens[i].TokenType == TSqlTokenType.Collate)
					for (int j = i + 1; j <= argument.LastTokenIndex; j++)
						if (_tokens[j].TokenType == TSqlTokenType.Identifier)
							return Collation(_tokens[j].Text) == "BINARY";
			return false;
		}

		/// <summary>A scalar function whose body is one RETURN: that expression, with the parameters replaced by the arguments.</summary>
		private string ScalarFunction(string schema, FunctionCall call)
		{
			Module module = _context.Catalog.Find(schema, call.FunctionName.Value)
				?? throw new Microsoft.Data.Sqlite.SqliteException("Cannot find the function '" + (schema == null ? call.FunctionName.Value : schema + "." + call.FunctionName.Value) + "'.", 1);
			var body = (FunctionStatementBody)module.Statement;
			var statements = body.StatementList?.Statements;
			while (statements != null && statements.Count == 1 && statements[0] is BeginEndBlockStatement block)
				statements = block.StatementList.Statements;
			if (!(body.ReturnType is ScalarFunctionReturnType) || statements == null || statements.Count != 1 || !(statements[0] is ReturnStatement { Expression: not null } result))
				throw NotSupported("a scalar function with more than a RETURN");
			return "(" + new Renderer(_context, body, Bind(module, call.Parameters)).R(result.Expression) + ")";
		}

		private static string TypeName(DataTypeReference type) => type switch
		{
			SqlDataTypeReference sql => sql.SqlDataTypeOption.ToString().ToLowerInvariant(),
			_ => type.Name.BaseIdentifier.Value.ToLowerInvariant(),
		};

		private string Convert(DataTypeReference type, string value, ScalarExpression style, bool tryConvert)
		{
			string name = TypeName(type);
			// Type length and precision are not applied, so converting to varchar(3) keeps the
			// whole text. SQLite's CAST to INTEGER or REAL also turns non-numeric text into 0 or
			// its leading number, instead of raising an error as SQL Server does.
			if (style == null && !tryConvert)
			{
				switch (name)
				{
					case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
						return "CAST(" + value + " AS TEXT)";
					case "int": case "bigint": case "smallint": case "tinyint":
						return "CAST(" + value + " AS INTEGER)";
					case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney":
						return "CAST(" + value + " AS REAL)";
				}
			}
			return (tryConvert ? "tsql_try_convert(" : "tsql_convert(") + Literal(name) + ", " + value + ", " + (style == null ? "NULL" : R(style)) + ")";
		}

		private enum Kind
		{
			Unknown,
			Text,
			Number,
		}

		/// <summary>T-SQL's + joins text and adds numbers: where the operands' types show which, it is written so; else it is decided per value.</summary>
		private string Add(BinaryExpression add)
		{
			string first = R(add.FirstExpression), second = R(add.SecondExpression);
			Kind a = KindOf(add.FirstExpression), b = KindOf(add.SecondExpression);
			// A string literal on either side forces concatenation, so '1' + 1 gives '11' here,
			// where SQL Server converts the string by type precedence and gives 2.
			if (a == Kind.Text || b == Kind.Text)
				return "((" + first + ") || (" + second + "))";
			if (a == Kind.Number || b == Kind.Number)
				return "((" + first + ") + (" + second + "))";
			return "tsql_add(" + first + ", " + second + ")";
		}

		private static Kind KindOf(ScalarExpression expression)
		{
			Kind First(IEnumerable<ScalarExpression> expressions) =>
				expressions.Select(KindOf).FirstOrDefault(k => k != Kind.Unknown);
			switch (expression)
			{
				case StringLiteral:
					return Kind.Text;
				case IntegerLiteral:
				case NumericLiteral:
				case RealLiteral:
				case MoneyLiteral:
				case UnaryExpression:
					return Kind.Number;
				case ParenthesisExpression parenthesis:
					return KindOf(parenthesis.Expression);
				case BinaryExpression binary:
					if (binary.BinaryExpressionType != BinaryExpressionType.Add)
						return Kind.Number;
					Kind a = KindOf(binary.FirstExpression), b = KindOf(binary.SecondExpression);
					return a == Kind.Text || b == Kind.Text ? Kind.Text : a == Kind.Number || b == Kind.Number ? Kind.Number : Kind.Unknown;
				case CastCall cast:
					return KindOfType(TypeName(cast.DataType));
				case ConvertCall convert:
					return KindOfType(TypeName(convert.DataType));
				case LeftFunctionCall:
				case RightFunctionCall:
					return Kind.Text;
				case FunctionCall call:
					switch (call.FunctionName.Value.ToUpperInvariant())
					{
						case "REPLACE": case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "TRIM": case "SUBSTRING": case "CONCAT": case "STR":
						case "CHAR": case "NCHAR": case "REPLICATE": case "SPACE": case "STUFF": case "REVERSE": case "FORMAT": case "NEWID": case "STRING_AGG": case "QUOTENAME":
							return Kind.Text;
						case "LEN": case "CHARINDEX": case "COUNT": case "DATEDIFF": case "DATEPART": case "ABS": case "ROUND": case "YEAR": case "MONTH": case "DAY":
						case "FLOOR": case "CEILING": case "SIGN": case "POWER": case "ROW_NUMBER":
							return Kind.Number;
						case "ISNULL":
							return First(call.Parameters);
						default:
							return Kind.Unknown;
					}
				case CoalesceExpression coalesce:
					return First(coalesce.Expressions);
				case SearchedCaseExpression searched:
					return First(searched.WhenClauses.Select(w => w.ThenExpression).Append(searched.ElseExpression).Where(e => e != null));
				case SimpleCaseExpression simple:
					return First(simple.WhenClauses.Select(w => w.ThenExpression).Append(simple.ElseExpression).Where(e => e != null));
				case IIfCall iif:
					return First(new[] { iif.ThenExpression, iif.ElseExpression });
				case ScalarSubquery subquery when subquery.QueryExpression is QuerySpecification { SelectElements.Count: 1 } single && single.SelectElements[0] is SelectScalarExpression element:
					return KindOf(element.Expression);
				default:
					return Kind.Unknown;
			}
		}

		private static Kind KindOfType(string type) => type switch
		{
			"char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" => Kind.Text,
			"int" or "bigint" or "smallint" or "tinyint" or "float" or "real" or "decimal" or "numeric" or "money" => Kind.Number,
			_ => Kind.Unknown,
		};

		#endregion
	}
}

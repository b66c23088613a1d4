// Part of the SQL Server stand-in: T-SQL statements as SQLite statements, or as the steps that run
// between them (IF, WHILE, variables, procedure calls).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerOnSqlite
{
	internal sealed partial class Renderer
	{
		public List<Step> CompileScript(TSqlScript script) =>
			Compile(script.Batches.SelectMany(b => b.Statements));

		/// <summary>A command of type StoredProcedure: the procedure's body with its parameters taken from the command's.</summary>
		public static List<Step> CompileProcedureCall(TranslationContext context, string name)
		{
			var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']', '"')).ToArray();
			Module module = context.Catalog.Find(parts.Length > 1 ? parts[parts.Length - 2] : null, parts.Last());
			if (module?.Statement is not ProcedureStatementBody procedure)
				throw new SqliteException("Could not find stored procedure '" + name + "'.", 1);
			var arguments = new Dictionary<string, Argument>(StringComparer.Ordinal);
			foreach (ProcedureParameter parameter in procedure.Parameters)
			{
				string variable = parameter.VariableName.Value.ToLowerInvariant();
				arguments[variable] = context.TableParameters.ContainsKey(variable) || parameter.Value == null
					? new Argument(variable, new[] { variable })
					: new Argument("ifnull(" + variable + ", " + new Renderer(context, procedure, null).R(parameter.Value) + ")", new[] { variable });
			}
			return new Renderer(context, procedure, arguments).Compile(procedure.StatementList.Statements);
		}

		private List<Step> Compile(IEnumerable<TSqlStatement> statements)
		{
			var steps = new List<Step>();
			foreach (TSqlStatement statement in statements)
				steps.AddRange(Compile(statement));
			return steps;
		}

		private SqlStep Sql(Func<string> render, bool returnsRows = false)
		{
			_variables = new HashSet<string>(StringComparer.Ordinal);
			string sql = render();
			return new SqlStep(sql, _variables, returnsRows);
		}

		private SqlStep Condition(BooleanExpression predicate) => Sql(() => "SELECT CASE WHEN " + R(predicate) + " THEN 1 ELSE 0 END");

		private IEnumerable<Step> Compile(TSqlStatement statement)
		{
			switch (statement)
			{
				case SelectStatement select when select.QueryExpression is QuerySpecification query && query.SelectElements.Any(e => e is SelectSetVariable):
					var targets = query.SelectElements.Select(e => (e as SelectSetVariable)?.Variable.Name.ToLowerInvariant()
						?? throw NotSupported("a SELECT that both assigns variables and returns rows")).ToList();
					return new[] { new SetStep { Variables = targets, Query = Sql(() => Select(select)) } };
				case SelectStatement select when select.Into != null:
					return new[] { Sql(() => "CREATE " + (SchemaOf(select.Into) == "temp" ? "TEMP TABLE " + Quote(select.Into.BaseIdentifier.Value) : "TABLE " + R(select.Into)) + " AS " + Select(select)) };
				case SelectStatement select:
					return new[] { Sql(() => Select(select), true) };
				case InsertStatement insert:
					return new[] { Sql(() => Insert(insert)) };
				case UpdateStatement update:
					return new[] { Sql(() => Update(update)) };
				case DeleteStatement delete:
					return new[] { Sql(() => Delete(delete)) };
				case TruncateTableStatement truncate:
					return new[] { Sql(() => "DELETE FROM " + R(truncate.TableName)) };
				case CreateTableStatement create:
					return CreateTable(create);
				case AlterTableAddTableElementStatement add:
					return AlterTableAdd(add);
				// A dropped constraint is rendered as DROP INDEX IF EXISTS, so naming a constraint
				// the table does not have is silently ignored here. SQL Server raises an error for
				// it.
				case AlterTableDropTableElementStatement drop:
					return drop.AlterTableDropTableElements.Select(e => Sql(() => e.TableElementType == TableElementType.Column
						? "ALTER TABLE " + R(drop.SchemaObjectName) + " DROP COLUMN " + Quote(e.Name.Value)
						: "DROP INDEX IF EXISTS " + Quote(SchemaOf(drop.SchemaObjectName)) + "." + Quote(e.Name.Value)));
				case CreateIndexStatement index:
					return new[] { Sql(() => "CREATE " + (index.Unique ? "UNIQUE " : string.Empty) + "INDEX " + Quote(SchemaOf(index.OnName)) + "." + Quote(index.Name.Value)
						+ " ON " + Quote(index.OnName.BaseIdentifier.Value) + " (" + string.Join(", ", index.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value)
							+ (c.SortOrder == SortOrder.Descending ? " DESC" : string.Empty))) + ")" + (index.FilterPredicate != null ? " WHERE " + R(index.FilterPredicate) : string.Empty)) };
				case DropIndexStatement drop:
					return drop.DropIndexClauses.Cast<DropIndexClause>().Select(c => Sql(() => "DROP INDEX " + (drop.IsIfExists ? "IF EXISTS " : string.Empty)
						+ Quote(SchemaOf(c.Object)) + "." + Quote(c.Index.Value)));
				case DropTableStatement drop:
					return drop.Objects.Select(o => Sql(() => "DROP TABLE " + (drop.IsIfExists ? "IF EXISTS " : string.Empty) + R(o)));
				case CreateViewStatement or CreateOrAlterViewStatement:
					return CreateView((ViewStatementBody)statement);
				case CreateFunctionStatement or CreateProcedureStatement or CreateTypeTableStatement:
					return new[] { SaveModule(statement, "INSERT INTO main.sys_modules VALUES (@__schema, @__name, @__type, @__definition, getdate(), getdate())", null) };
				case AlterFunctionStatement or AlterProcedureStatement:
					return new[] { SaveModule(statement, "UPDATE main.sys_modules SET type = @__type, definition = @__definition, modify_date = getdate() WHERE schema_name = @__schema AND name = @__name",
						"Cannot alter the object because it does not exist.") };
				case CreateOrAlterFunctionStatement or CreateOrAlterProcedureStatement:
					return new[] { SaveModule(statement, "INSERT OR REPLACE INTO main.sys_modules VALUES (@__schema, @__name, @__type, @__definition, "
						+ "ifnull((SELECT create_date FROM main.sys_modules WHERE schema_name = @__schema AND name = @__name), getdate()), getdate())", null) };
				case DropObjectsStatement drop when drop is DropFunctionStatement or DropProcedureStatement:
					return drop.Objects.Select(o => DropModule(o, drop.IsIfExists));
				case DropTypeStatement drop:
					return new[] { DropModule(drop.Name, drop.IsIfExists) };
				case SetVariableStatement set:
					if (set.AssignmentKind != AssignmentKind.Equals || set.Expression == null)
						throw NotSupported("this SET of a variable");
					return new[] { new SetStep { Variables = new List<string> { set.Variable.Name.ToLowerInvariant() }, Query = Sql(() => "SELECT " + R(set.Expression)), IsSet = true } };
				case DeclareVariableStatement declare:
					return declare.Declarations.Select(d => new SetStep
					{
						Variables = new List<string> { d.VariableName.Value.ToLowerInvariant() },
						Query = d.Value == null ? null : Sql(() => "SELECT " + R(d.Value)),
						IsSet = true,
					});
				case IfStatement condition:
					return new[] { new IfStep { Condition = Condition(condition.Predicate), Then = Compile(new[] { condition.ThenStatement }), Else = condition.ElseStatement == null ? new List<Step>() : Compile(new[] { condition.ElseStatement }) } };
				case WhileStatement loop:
					return new[] { new WhileStep { Condition = Condition(loop.Predicate), Body = Compile(new[] { loop.Statement }) } };
				case BeginEndBlockStatement block:
					return Compile(block.StatementList.Statements);
				// RETURN ends the steps without keeping its value, whereas SQL Server hands an
				// integer RETURN value back as the procedure's return status.
				case ReturnStatement:
					return new[] { new ReturnStep() };
				case ExecuteStatement execute:
					return Execute(execute);
				// These statements compile to no steps. CREATE SCHEMA creates no schema here. SET
				// ROWCOUNT does not limit the rows a later statement returns or changes. SET
				// TRANSACTION ISOLATION LEVEL does not change locking. PRINT sends no message to
				// the client. SQL Server does each of these.
				case CreateSchemaStatement:
				case SetCommandStatement:
				case PredicateSetStatement:
				case SetTransactionIsolationLevelStatement:
				case SetRowCountStatement:
				case PrintStatement:
					return Array.Empty<Step>();
				default:
					throw NotSupported("the statement " + statement.GetType().Name);
			}
		}

		/// <summary>The statement's text, as its module keeps it.</summary>
		private string Text(TSqlFragment fragment) =>
			string.Concat(Enumerable.Range(fragment.FirstTokenIndex, fragment.LastTokenIndex - fragment.FirstTokenIndex + 1).Select(i => _tokens[i].Text));

		private SqlStep SaveModule(TSqlStatement statement, string sql, string required)
		{
			SchemaObjectName name;
			string type;
			switch (statement)
			{
				case FunctionStatementBody function:
					name = function.Name;
					type = function.ReturnType switch { SelectFunctionReturnType => "IF", TableValuedFunctionReturnType => "TF", _ => "FN" };
					break;
				case ProcedureStatementBody procedure:
					name = procedure.ProcedureReference.Name;
					type = "P";
					break;
				default:
					name = ((CreateTypeTableStatement)statement).Name;
					type = "TT";
					break;
			}
			var step = new SqlStep(sql, new[] { "@__schema", "@__name", "@__type", "@__definition" }, false) { ChangesCatalog = true, Required = required };
			step.Constants["@__schema"] = SchemaOf(name);
			step.Constants["@__name"] = name.BaseIdentifier.Value;
			step.Constants["@__type"] = type;
			step.Constants["@__definition"] = Text(statement);
			return step;
		}

		private static SqlStep DropModule(SchemaObjectName name, bool ifExists)
		{
			var step = new SqlStep("DELETE FROM main.sys_modules WHERE schema_name = @__schema AND name = @__name", new[] { "@__schema", "@__name" }, false)
			{
				ChangesCatalog = true,
				Required = ifExists ? null : "Cannot drop '" + name.BaseIdentifier.Value + "', because it does not exist.",
			};
			step.Constants["@__schema"] = SchemaOf(name);
			step.Constants["@__name"] = name.BaseIdentifier.Value;
			return step;
		}

		/// <summary>EXEC of a procedure: its body, with its parameters replaced by the arguments (by name or position).</summary>
		private IEnumerable<Step> Execute(ExecuteStatement execute)
		{
			if (!(execute.ExecuteSpecification.ExecutableEntity is ExecutableProcedureReference reference) || reference.ProcedureReference.ProcedureReference == null)
				throw NotSupported("EXEC of anything but a procedure");
			SchemaObjectName name = reference.ProcedureReference.ProcedureReference.Name;
			// The variable of EXEC @r = procedure always gets 0 here, from the fixed SELECT 0 run
			// after the body. SQL Server assigns the procedure's return status instead, which is
			// the value of its RETURN or 0.
			var result = execute.ExecuteSpecification.Variable == null ? null
				: new SetStep { Variables = new List<string> { execute.ExecuteSpecification.Variable.Name.ToLowerInvariant() }, Query = new SqlStep("SELECT 0", Array.Empty<string>(), false), IsSet = true };
			// One server process uses the database: an application lock is granted at once. A module
			// is expanded from its definition at each call, so refreshing one has nothing to do.
			if (name.BaseIdentifier.Value.Equals("sp_getapplock", StringComparison.OrdinalIgnoreCase) || name.BaseIdentifier.Value.Equals("sp_releaseapplock", StringComparison.OrdinalIgnoreCase)
				|| name.BaseIdentifier.Value.Equals("sp_refreshsqlmodule", StringComparison.OrdinalIgnoreCase))
				return result == null ? Array.Empty<Step>() : new Step[] { result };
			Module module = _context.Catalog.Find(name.SchemaIdentifier?.Value, name.BaseIdentifier.Value);
			if (module?.Statement is not ProcedureStatementBody procedure)
				throw new SqliteException("Could not find stored procedure '" + name.BaseIdentifier.Value + "'.", 1);
			var ordered = new List<ScalarExpression>();
			foreach (ProcedureParameter parameter in procedure.Parameters)
			{
				var byName = reference.Parameters.FirstOrDefault(p => p.Variable != null && p.Variable.Name.Equals(parameter.VariableName.Value, StringComparison.OrdinalIgnoreCase));
				int position = procedure.Parameters.IndexOf(parameter);
				ordered.Add(byName?.ParameterValue ?? (position < reference.Parameters.Count && reference.Parameters[position].Variable == null ? reference.Parameters[position].ParameterValue : null));
			}
			var arguments = Bind(module, ordered.Select(a => a ?? new DefaultLiteral()).ToList());
			var steps = new Renderer(_context, procedure, arguments).Compile(procedure.StatementList.Statements);
			if (result != null)
				steps.Add(result);
			return steps;
		}

		/// <summary>A SELECT statement's query, with its common table expressions; query hints are dropped.</summary>
		private string Select(SelectStatement select) =>
			(select.WithCtesAndXmlNamespaces != null ? R(select.WithCtesAndXmlNamespaces) + " " : string.Empty) + R(select.QueryExpression);

		private string Insert(InsertStatement insert)
		{
			InsertSpecification spec = insert.InsertSpecification;
			if (spec.OutputClause != null || spec.OutputIntoClause != null || spec.TopRowFilter != null)
				throw NotSupported("INSERT with OUTPUT or TOP");
			string source = spec.InsertSource switch
			{
				ValuesInsertSource values => values.IsDefaultValues ? "DEFAULT VALUES" : R(values),
				SelectInsertSource select => R(select.Select),
				_ => throw NotSupported("INSERT ... EXEC"),
			};
			string columns = spec.Columns.Count > 0 ? " (" + string.Join(", ", spec.Columns.Select(c => Quote(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")" : string.Empty;
			return (insert.WithCtesAndXmlNamespaces != null ? R(insert.WithCtesAndXmlNamespaces) + " " : string.Empty)
				+ "INSERT INTO " + R(spec.Target) + columns + " " + source;
		}

		private string Assignments(IList<SetClause> clauses, Func<AssignmentSetClause, string, string> value)
		{
			return string.Join(", ", clauses.Select(clause =>
			{
				if (!(clause is AssignmentSetClause set) || set.Variable != null || set.Column == null)
					throw NotSupported("this SET clause");
				string column = Quote(set.Column.MultiPartIdentifier.Identifiers.Last().Value);
				string newValue = value(set, R(set.NewValue));
				return column + " = " + (set.AssignmentKind switch
				{
					AssignmentKind.Equals => newValue,
					AssignmentKind.AddEquals => "tsql_add(" + column + ", " + newValue + ")",
					AssignmentKind.SubtractEquals => "(" + column + " - (" + newValue + "))",
					AssignmentKind.MultiplyEquals => "(" + column + " * (" + newValue + "))",
					_ => throw NotSupported("this compound assignment"),
				});
			}));
		}

		/// <summary>
		/// UPDATE ... FROM: the FROM and WHERE run as written in a subquery that also gives the
		/// target row's rowid and the new values; the target table is updated from it by rowid.
		/// </summary>
		private string Update(UpdateStatement update)
		{
			UpdateSpecification spec = update.UpdateSpecification;
			if (spec.OutputClause != null || spec.OutputIntoClause != null)
				throw NotSupported("UPDATE with OUTPUT");
			string with = update.WithCtesAndXmlNamespaces != null ? R(update.WithCtesAndXmlNamespaces) + " " : string.Empty;
			var target = (NamedTableReference)spec.Target;
			if (spec.FromClause == null)
			{
				string where = spec.WhereClause != null ? " " + R(spec.WhereClause) : string.Empty;
				if (spec.TopRowFilter != null)
					where = " WHERE rowid IN (SELECT rowid FROM " + R(target.SchemaObject) + where + " LIMIT " + R(spec.TopRowFilter.Expression) + ")";
				return with + "UPDATE " + R(target) + " SET " + Assignments(spec.SetClauses, (_, v) => v) + where;
			}
			var (table, reference) = FindTarget(spec.FromClause, target);
			var values = new List<string>();
			string sets = Assignments(spec.SetClauses, (_, v) =>
			{
				values.Add(v + " AS \"__v" + values.Count + "\"");
				return "\"__u\".\"__v" + (values.Count - 1) + "\"";
			});
			return with + "UPDATE " + R(table.SchemaObject) + " AS \"__t\" SET " + sets + " FROM (SELECT " + reference + ".rowid AS \"__rid\", " + string.Join(", ", values)
				+ " " + R(spec.FromClause) + (spec.WhereClause != null ? " " + R(spec.WhereClause) : string.Empty)
				+ (spec.TopRowFilter != null ? " LIMIT " + R(spec.TopRowFilter.Expression) : string.Empty) + ") AS \"__u\" WHERE \"__t\".rowid = \"__u\".\"__rid\"";
		}

		/// <summary>DELETE ... FROM: the rows whose rowid the FROM and WHERE give; the target may be a derived table over one table.</summary>
		private string Delete(DeleteStatement delete)
		{
			DeleteSpecification spec = delete.DeleteSpecification;
			if (spec.OutputClause != null || spec.OutputIntoClause != null)
				throw NotSupported("DELETE with OUTPUT");
			string with = delete.WithCtesAndXmlNamespaces != null ? R(delete.WithCtesAndXmlNamespaces) + " " : string.Empty;
			var target = (NamedTableReference)spec.Target;
			string limit = spec.TopRowFilter != null ? " LIMIT " + R(spec.TopRowFilter.Expression) : string.Empty;
			string where = spec.WhereClause != null ? " " + R(spec.WhereClause) : string.Empty;
			if (spec.FromClause == null)
				return with + "DELETE FROM " + R(target.SchemaObject) + (limit.Length == 0 ? where : " WHERE rowid IN (SELECT rowid FROM " + R(target.SchemaObject) + where + limit + ")");
			string targetName = target.SchemaObject.BaseIdentifier.Value;
			var derived = Tables(spec.FromClause.TableReferences).OfType<QueryDerivedTable>().FirstOrDefault(d => d.Alias?.Value.Equals(targetName, StringComparison.OrdinalIgnoreCase) == true);
			if (derived != null)
			{
				if (!(derived.QueryExpression is QuerySpecification inner) || inner.FromClause?.TableReferences.Count != 1 || !(inner.FromClause.TableReferences[0] is NamedTableReference baseTable))
					throw NotSupported("DELETE through a derived table over more than one table");
				_extraColumns[inner] = (baseTable.Alias != null ? Quote(baseTable.Alias.Value) : Quote(baseTable.SchemaObject.BaseIdentifier.Value)) + ".rowid AS \"__rid\"";
				try
				{
					return with + "DELETE FROM " + R(baseTable.SchemaObject) + " WHERE rowid IN (SELECT " + Quote(targetName) + ".\"__rid\" " + R(spec.FromClause) + where + limit + ")";
				}
				finally
				{
					_extraColumns.Remove(inner);
				}
			}
			var (table, reference) = FindTarget(spec.FromClause, target);
			return with + "DELETE FROM " + R(table.SchemaObject) + " WHERE rowid IN (SELECT " + reference + ".rowid " + R(spec.FromClause) + where + limit + ")";
		}

		/// <summary>The table of the FROM clause that UPDATE/DELETE names (by alias, else by name), and how the FROM refers to it.</summary>
		private (NamedTableReference Table, string Reference) FindTarget(FromClause from, NamedTableReference target)
		{
			string name = target.SchemaObject.BaseIdentifier.Value;
			var tables = Tables(from.TableReferences).OfType<NamedTableReference>().ToList();
			var table = tables.FirstOrDefault(t => t.Alias?.Value.Equals(name, StringComparison.OrdinalIgnoreCase) == true)
				?? tables.FirstOrDefault(t => t.Alias == null && t.SchemaObject.BaseIdentifier.Value.Equals(name, StringComparison.OrdinalIgnoreCase))
				?? throw NotSupported("UPDATE/DELETE of '" + name + "' that is no table of its FROM clause");
			return (table, Quote(table.Alias?.Value ?? table.SchemaObject.BaseIdentifier.Value));
		}

		private static IEnumerable<TableReference> Tables(IEnumerable<TableReference> references)
		{
			foreach (TableReference reference in references)
			{
				switch (reference)
				{
					case JoinTableReference join:
						foreach (var t in Tables(new[] { join.FirstTableReference, join.SecondTableReference }))
							yield return t;
						break;
					case JoinParenthesisTableReference parenthesis:
						foreach (var t in Tables(new[] { parenthesis.Join }))
							yield return t;
						break;
					default:
						yield return reference;
						break;
				}
			}
		}

		#region Tables

		/// <summary>
		/// A column as SQLite declares it: the T-SQL type kept (MAX as -1), text ignoring case
		/// unless a binary collation is named, defaults in parentheses.
		/// </summary>
		private string Column(ColumnDefinition column, bool inAlter)
		{
			var sb = new StringBuilder(Quote(column.ColumnIdentifier.Value));
			if (column.DataType != null)
			{
				string name = TypeName(column.DataType);
				var parameters = (column.DataType as ParameterizedDataTypeReference)?.Parameters ?? new List<Literal>();
				sb.Append(' ').Append(name.ToUpperInvariant());
				if (parameters.Count > 0)
					sb.Append('(').Append(string.Join(",", parameters.Select(p => p is MaxLiteral ? "-1" : p.Value))).Append(')');
				if (column.Collation != null)
					sb.Append(" COLLATE ").Append(Collation(column.Collation.Value));
				else if (KindOfType(name) == Kind.Text || name == "xml" || name == "uniqueidentifier")
					sb.Append(" COLLATE NOCASE");
			}
			if (column.ComputedColumnExpression != null)
				sb.Append(" GENERATED ALWAYS AS (").Append(R(column.ComputedColumnExpression)).Append(") VIRTUAL");
			if (column.IdentityOptions != null)
				throw NotSupported("IDENTITY columns");
			bool hasDefault = column.DefaultConstraint != null;
			foreach (ConstraintDefinition constraint in column.Constraints)
			{
				switch (constraint)
				{
					// In ALTER TABLE ... ADD, a NOT NULL column without a default is added here as
					// nullable. SQL Server keeps it NOT NULL, and refuses to add it to a table
					// that already has rows.
					case NullableConstraintDefinition nullable when !nullable.Nullable && (!inAlter || hasDefault):
						sb.Append(" NOT NULL");
						break;
					// A UNIQUE or PRIMARY KEY written on the column itself is dropped in ALTER
					// TABLE ... ADD, so nothing enforces it here. SQL Server adds the constraint
					// with the column.
					case UniqueConstraintDefinition unique when !inAlter:
						sb.Append(unique.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE");
						break;
				}
			}
			if (hasDefault)
				sb.Append(" DEFAULT (").Append(R(column.DefaultConstraint.Expression)).Append(')');
			return sb.ToString();
		}

		private string UniqueIndex(SchemaObjectName table, UniqueConstraintDefinition unique, int number) =>
			"CREATE UNIQUE INDEX " + Quote(SchemaOf(table)) + "." + Quote(unique.ConstraintIdentifier?.Value ?? "UQ_" + table.BaseIdentifier.Value + "_" + number)
			+ " ON " + Quote(table.BaseIdentifier.Value) + " (" + string.Join(", ", unique.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")";

		private IEnumerable<Step> CreateTable(CreateTableStatement create)
		{
			SchemaObjectName name = create.SchemaObjectName;
			var steps = new List<Step>();
			steps.Add(Sql(() =>
			{
				var parts = create.Definition.ColumnDefinitions.Select(c => Column(c, false)).ToList();
				foreach (var key in create.Definition.TableConstraints.OfType<UniqueConstraintDefinition>().Where(u => u.IsPrimaryKey))
					parts.Add("PRIMARY KEY (" + string.Join(", ", key.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
				return (SchemaOf(name) == "temp" ? "CREATE TEMP TABLE " + Quote(name.BaseIdentifier.Value) : "CREATE TABLE " + R(name)) + " (" + string.Join(", ", parts) + ")";
			}));
			int number = 0;
			foreach (var unique in create.Definition.TableConstraints.OfType<UniqueConstraintDefinition>().Where(u => !u.IsPrimaryKey))
				steps.Add(Sql(() => UniqueIndex(name, unique, ++number)));
			foreach (var index in create.Definition.Indexes)
				steps.Add(Sql(() => "CREATE " + (index.Unique ? "UNIQUE " : string.Empty) + "INDEX " + Quote(SchemaOf(name)) + "." + Quote(index.Name.Value) + " ON " + Quote(name.BaseIdentifier.Value)
					+ " (" + string.Join(", ", index.Columns.Select(c => Quote(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")"));
			return steps;
		}

		/// <summary>
		/// CREATE VIEW (CREATE OR ALTER VIEW drops the one there first): a view of an attached schema's
		/// file names its tables without their schema, as SQLite finds them in that file.
		/// </summary>
		private IEnumerable<Step> CreateView(ViewStatementBody view)
		{
			var steps = new List<Step>();
			if (view is CreateOrAlterViewStatement)
				steps.Add(Sql(() => "DROP VIEW IF EXISTS " + R(view.SchemaObjectName)));
			steps.Add(Sql(() =>
			{
				string name = R(view.SchemaObjectName);
				_viewSchema = SchemaOf(view.SchemaObjectName);
				try
				{
					return "CREATE VIEW " + name + " AS " + Select(view.SelectStatement);
				}
				finally
				{
					_viewSchema = null;
				}
			}));
			return steps;
		}

		/// <summary>ALTER TABLE ... ADD: each column in turn; a UNIQUE constraint becomes a unique index of its name.</summary>
		private IEnumerable<Step> AlterTableAdd(AlterTableAddTableElementStatement add)
		{
			SchemaObjectName name = add.SchemaObjectName;
			var steps = new List<Step>();
			foreach (ColumnDefinition column in add.Definition.ColumnDefinitions)
				steps.Add(Sql(() => "ALTER TABLE " + R(name) + " ADD COLUMN " + Column(column, true)));
			int number = 0;
			foreach (ConstraintDefinition constraint in add.Definition.TableConstraints)
			{
				if (constraint is UniqueConstraintDefinition unique)
				{
					if (unique.IsPrimaryKey)
						throw NotSupported("adding a primary key to a table");
					steps.Add(Sql(() => UniqueIndex(name, unique, ++number)));
				}
			}
			return steps;
		}

		#endregion
	}
}

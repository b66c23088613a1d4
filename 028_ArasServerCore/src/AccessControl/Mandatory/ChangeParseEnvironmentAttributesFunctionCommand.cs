namespace Aras.Server.Core.AccessControl.Mandatory
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Aras.Server.Core.DBClasses;

    /// <summary>
    /// Changes the database function used to replace a variable in the <see cref="Policy.Rule"/>
    /// by the parsed environment attribute.
    /// </summary>
    /// <remarks>
    /// Instead of having a single <see href="https://www.yeahhub.com/how-create-table-valued-function-sql-server-database/">table-valued function</see>
    /// that dynamically accepts any attribute, we generate a new specific body for our function every
    /// time policy is changed.
    /// Disadvantage is more complexity and a need to recompile the function.
    /// An advantage is that static SQL builder instantly verifies policies rule conditions on saving policy that surfaces errors and helps debugging.
    /// </remarks>
    internal sealed class ChangeParseEnvironmentAttributesFunctionCommand : ICommand<PolicyEnvironmentAttributeParserContext>
    {
        /// <remarks>
        /// The <see href="https://learn.microsoft.com/en-us/sql/relational-databases/user-defined-functions/create-user-defined-functions-database-engine?view=sql-server-ver16">table-valued function</see>
        /// fits best since we don't need any parameters and are likely to use it in <c>WHERE</c> or <c>HAVING</c> SQL-clauses.
        /// We can filter out unnecessary records and return filtered table without losing performance.
        /// </remarks>
        private const string EnvironmentAttributeParserSqlTemplate = "ALTER FUNCTION [innovator].[ParseEnvironmentAttributes]\r\n(\r\n\t@env_attrs XML\r\n)\r\nRETURNS TABLE\r\nAS\r\nRETURN\r\n(\r\n\t{0}\r\n)";
        /// <summary>
        /// A table-valued function must return at least one named column, so with no attributes
        /// this body keeps the function valid while WHERE 1 = 0 makes it return no rows.
        /// </summary>
        private const string EmptyResultFunctionBody = "SELECT 1 AS [1] WHERE 1 = 0";
        private readonly IDatabase _database;

        public ChangeParseEnvironmentAttributesFunctionCommand(IDatabase database)
        {
            _database = database;
        }

        public void Execute(PolicyEnvironmentAttributeParserContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            IReadOnlyCollection<EnvironmentAttributeInfo> attributes = context.Attributes;
            // Each attribute becomes one column; with none, the empty body is used.
            string body = attributes.Any() ? GenerateParseEnvironmentAttributesBody(attributes) : EmptyResultFunctionBody;
            string functionDefenition = string.Format(CultureInfo.InvariantCulture, EnvironmentAttributeParserSqlTemplate, body);
            // ALTER only succeeds if the function already exists in the database.
            _database.InnDatabase.ExecuteSQL(functionDefenition);
        }

        private string GenerateParseEnvironmentAttributesBody(IEnumerable<EnvironmentAttributeInfo> attributes)
        {
            // Text attributes are always read as NVARCHAR(MAX), whatever GetSQLType returns for
            // text; the column name is quoted so any attribute name forms a valid identifier.
            IEnumerable<string> selectList = attributes.Select(a => new
                {
                    XPath = CreateSelectEnvironmentAttributeValueXPath(a),
                    Type = a.Type == InnovatorDataType.Text
                        ? "NVARCHAR(MAX)"
                        : _database.InnDatabase.GetSQLType(a.Type),
                    ColumnName = _database.InnDatabase.QuoteName(a.Name),
                })
                .Select(a => FormattableString.Invariant($"@env_attrs.value('{a.XPath}', '{a.Type}') {a.ColumnName}"));

            // For two attributes this gives "SELECT @env_attrs.value(...)
            // [a]\r\n\t,@env_attrs.value(...) [b]".
            return FormattableString.Invariant($"SELECT {string.Join("\r\n\t,", selectList)}");
        }

        private static string CreateSelectEnvironmentAttributeValueXPath(EnvironmentAttributeInfo attribute)
        {
            // The '"' is used instead of '""' since environment attribute name is XML-escaped instead of SQL by this moment -
            // in order to parse XML we need to escape all spec chars.
            string attributeName = SqlQueryHelper.EscapeString(attribute.Name);
            string type = GetXmlSchemaType(attribute.Type);

            // The [1] used to select single value, otherwise it returns the cartesian product.
            return FormattableString.Invariant($@"(/EnvAttrs/Attr[@name=""{attributeName}""])[1] cast as {type}");
        }

        /// <summary>
        /// The trailing '?' allows an empty sequence, so a missing attribute yields NULL instead of
        /// a cast error.
        /// </summary>
        private static string GetXmlSchemaType(InnovatorDataType innovatorDataType)
        {
            switch (innovatorDataType)
            {
                // Primitive
                case InnovatorDataType.Integer: return "xs:integer?";
                case InnovatorDataType.Text: return "xs:string?";
                // Dates stay strings in XQuery; conversion to the SQL column type happens in
                // value().
                case InnovatorDataType.Date: // We expect only 'yyyy-MM-ddTHH:mm:ss'
                    return "xs:string?";

                // Any other data type aborts the rebuild before SQL is sent.
                default: throw new InvalidOperationException();
            }
        }
    }
}

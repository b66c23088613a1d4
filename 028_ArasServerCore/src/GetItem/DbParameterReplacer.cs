using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aras.Server.Core
{
    /// <summary>
    /// Writes the values of command parameters into SQL text in their place, as literals of their
    /// data types, for SQL that leaves without its parameters (the secured function bodies).
    /// </summary>
    internal class DbParameterReplacer
    {
        private readonly InnovatorDatabase _database;

        public DbParameterReplacer(InnovatorDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Each name is replaced where it stands whole (@p1 is not touched inside @p10); a null value
        /// becomes NULL. The property is the one whose SQL the parameters belong to.
        /// </summary>
        public string Replace(string sql, InnovatorDBCommandParameterCollection parameters, PropertyInfo propertyInfo)
        {
            return parameters
                .OrderByDescending(p => p.Name.Length)
                .Aggregate(sql, (text, parameter) => Regex.Replace(text,
                    Regex.Escape(parameter.Name) + @"(?![\w@#$])",
                    _ => ToLiteral(parameter),
                    RegexOptions.CultureInvariant));
        }

        private string ToLiteral(InnovatorDBCommandParameter parameter)
        {
            switch (parameter.Value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case DateTime date:
                    return _database.sqlCast(date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), InnovatorDataType.Date);
                default:
                    return _database.sqlCast(Convert.ToString(parameter.Value, CultureInfo.InvariantCulture), parameter.DataType);
            }
        }
    }
}

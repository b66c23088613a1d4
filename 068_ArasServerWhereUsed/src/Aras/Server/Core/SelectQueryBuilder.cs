using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
    /// <summary>
    /// Puts one SELECT together from its columns, its table followed by joins, and its conditions.
    /// </summary>
    internal sealed class SelectQueryBuilder
    {
        private readonly IErrorLookup _errorLookup;
        private readonly List<string> _selects = new List<string>();
        private readonly List<string> _froms = new List<string>();
        private readonly List<string> _wheres = new List<string>();

        public SelectQueryBuilder(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        /// <summary>The operator between the WHERE conditions, AND unless set.</summary>
        public string ConditionBetweenWhereStatements { get; set; } = "AND";

        public void AddSelect(string column) => _selects.Add(column);

        /// <summary>The first call names the table; later ones add join clauses after it.</summary>
        public void AddFrom(string tableOrJoin) => _froms.Add(tableOrJoin);

        public void AddWhere(string condition) => _wheres.Add(condition);

        /// <summary>A query with no column or no table is refused.</summary>
        public string GetResult()
        {
            if (_selects.Count == 0 || _froms.Count == 0)
            {
                throw new InnovatorServerException(_errorLookup.Lookup("SelectQueryBuilder_IncompleteQuery"));
            }

            string sql = "SELECT " + string.Join(", ", _selects) + "\r\nFROM " + string.Join("\r\n", _froms);
            if (_wheres.Count > 0)
            {
                sql += "\r\nWHERE (" + string.Join(") " + ConditionBetweenWhereStatements + " (", _wheres) + ")";
            }
            return sql;
        }
    }
}

/*
 * Suppresses "WhereAttribute" violations when the item's where attribute matches a SQL template,
 * with the match decided by IgnoreParametersSqlFragmentEqualityComparer. Both the template and the
 * attribute are parsed as the condition of a fixed SELECT statement with TSql100Parser. The
 * template is parsed once, in the constructor, and a template with parse errors throws
 * SuppressionTemplateParseException. The attribute is parsed once per context and cached in the
 * context's Bag, including a null result after parse errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Suppressions
{
  [DebuggerDisplay("Category = {Category}, Template = {_whereTemplateSql}")]
  internal class WhereAttributeSuppressedRule : ISuppressedRule
  {   
    private const string WhereAttributeSqlKey = "WhereAttributeSqlFragment";
    /// <summary>
    /// Prepended so a bare condition parses as a full statement; "name = 'x'" becomes "SELECT *
    /// FROM USERS WHERE name = 'x'". Template and attribute get the same prefix, so they can be
    /// compared.
    /// </summary>
    private const string SqlCommandPrefix = "SELECT * FROM USERS WHERE ";

    private readonly string _whereTemplateSql;
    private readonly IgnoreParametersSqlFragmentEqualityComparer _queryToTemplateEqualityComparer;

    public string Category => "WhereAttribute";

    public WhereAttributeSuppressedRule(string whereTemplateSql)
    {
      // An empty string also throws ArgumentNullException, which SuppressionManager catches and
      // records.
      if (string.IsNullOrEmpty(whereTemplateSql))
      {
        throw new ArgumentNullException(nameof(whereTemplateSql));
      }

      _whereTemplateSql = whereTemplateSql;
      TSqlFragment whereTemplateSqlFragment = ParseWhereTemplate();
      _queryToTemplateEqualityComparer = new IgnoreParametersSqlFragmentEqualityComparer(whereTemplateSqlFragment);
    }

    public bool IsSatisfiedBy(ViolationSuppressionContext context)
    {
      var whereSqlFragment = ExtractWhereAttributeAsSqlFragment(context);
      // An attribute that could not be parsed yields null, and then the violation is not
      // suppressed.
      return whereSqlFragment != null && _queryToTemplateEqualityComparer.IsQuerySuitableForPattern(whereSqlFragment);
    }

    private static TSqlFragment ExtractWhereAttributeAsSqlFragment(ViolationSuppressionContext context)
    {
      // A cached entry may be null from an earlier failed parse; it is returned as is, without
      // parsing again.
      if (context.Bag.ContainsKey(WhereAttributeSqlKey))
      {
        return context.Bag.GetAs<TSqlFragment>(WhereAttributeSqlKey);
      }

      IList<ParseError> parseErrors;
      TSqlFragment parsedWhereAttribute = ParseWhereAttribute(context.Model, out parseErrors);
      if (parseErrors.Any())
      {
        // Null is stored rather than a partial tree, so every rule on this context treats the
        // attribute as unmatched.
        parsedWhereAttribute = null;
      }

      context.Bag.Add(WhereAttributeSqlKey, parsedWhereAttribute);
      return parsedWhereAttribute;
    }

    private static TSqlFragment Parse(string whereClause, out IList<ParseError> parseError)
    {
      var sqlCommand = SqlCommandPrefix + whereClause;
      TSqlFragment script;
      using (StringReader reader = new StringReader(sqlCommand))
      {
        // true turns on QUOTED_IDENTIFIER, so text in double quotes parses as an identifier, not
        // as a string.
        var parser = new TSql100Parser(true);
        script = parser.Parse(reader, out parseError);
      }

      return script;
    }

    private TSqlFragment ParseWhereTemplate()
    {
      IList<ParseError> parseError;
      TSqlFragment whereTemplateSqlFragment = Parse(_whereTemplateSql, out parseError);
      if (parseError.Any())
      {
        throw new SuppressionTemplateParseException(_whereTemplateSql);
      }

      return whereTemplateSqlFragment;
    }

    private static TSqlFragment ParseWhereAttribute(ItemModel model, out IList<ParseError> parseErrors)
    {
      // GetAttribute returns "" when the attribute is missing. The SQL is then "SELECT * FROM
      // USERS WHERE ", which fails to parse, so the violation is not suppressed.
      string whereAttributeSql = model.Item.GetAttribute("where");
      return Parse(whereAttributeSql, out parseErrors);
    }
  }
}

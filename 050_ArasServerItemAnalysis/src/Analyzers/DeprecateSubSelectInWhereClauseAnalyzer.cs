/*
 * Rejects where clauses that contain any SQL token outside a fixed allow list of operators,
 * literals, identifiers, comments, whitespace and a few expression keywords. Keywords such as
 * SELECT and FROM are not on the list, so a sub-select is flagged. Tokens are read from the parsed
 * script's token stream by index, from the search condition onward. Only the first disallowed
 * token is reported, giving at most one violation per where attribute.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Analyzers
{
  internal sealed class DeprecateSubSelectInWhereClauseAnalyzer : SqlInWhereAttributeAnalyzer
  {
    /// <summary>
    /// Token types allowed in a where condition; any other type, for example Select, From or Exec,
    /// is forbidden. Function names lex as Identifier, so they pass here.
    /// </summary>
    private static readonly HashSet<TSqlTokenType> AllowedTokenTypes = new HashSet<TSqlTokenType>
    {
      TSqlTokenType.None,
      TSqlTokenType.EndOfFile,
      TSqlTokenType.All,
      TSqlTokenType.And,
      TSqlTokenType.As,
      TSqlTokenType.Between,
      TSqlTokenType.Case,
      TSqlTokenType.Coalesce,
      TSqlTokenType.Collate,
      TSqlTokenType.Convert,
      TSqlTokenType.CurrentDate,
      TSqlTokenType.CurrentTime,
      TSqlTokenType.CurrentTimestamp,
      TSqlTokenType.Double,
      TSqlTokenType.Else,
      TSqlTokenType.End,
      TSqlTokenType.Escape,
      TSqlTokenType.In,
      TSqlTokenType.Is,
      TSqlTokenType.Like,
      TSqlTokenType.National,
      TSqlTokenType.Not,
      TSqlTokenType.Null,
      TSqlTokenType.NullIf,
      TSqlTokenType.Of,
      TSqlTokenType.On,
      TSqlTokenType.Or,
      TSqlTokenType.Some,
      TSqlTokenType.Then,
      TSqlTokenType.When,
      TSqlTokenType.Precision,
      TSqlTokenType.TryConvert,
      TSqlTokenType.Bang,
      TSqlTokenType.PercentSign,
      TSqlTokenType.Ampersand,
      TSqlTokenType.LeftParenthesis,
      TSqlTokenType.RightParenthesis,
      TSqlTokenType.LeftCurly,
      TSqlTokenType.RightCurly,
      TSqlTokenType.Star,
      TSqlTokenType.MultiplyEquals,
      TSqlTokenType.Plus,
      TSqlTokenType.Comma,
      TSqlTokenType.Minus,
      TSqlTokenType.Dot,
      TSqlTokenType.Divide,
      TSqlTokenType.Colon,
      TSqlTokenType.DoubleColon,
      TSqlTokenType.Semicolon,
      TSqlTokenType.LessThan,
      TSqlTokenType.EqualsSign,
      TSqlTokenType.GreaterThan,
      TSqlTokenType.Circumflex,
      TSqlTokenType.VerticalLine,
      TSqlTokenType.Tilde,
      TSqlTokenType.AddEquals,
      TSqlTokenType.SubtractEquals,
      TSqlTokenType.DivideEquals,
      TSqlTokenType.ModEquals,
      TSqlTokenType.BitwiseAndEquals,
      TSqlTokenType.BitwiseOrEquals,
      TSqlTokenType.BitwiseXorEquals,
      TSqlTokenType.Integer,
      TSqlTokenType.Numeric,
      TSqlTokenType.Real,
      TSqlTokenType.HexLiteral,
      TSqlTokenType.Money,
      TSqlTokenType.DollarPartition,
      TSqlTokenType.AsciiStringOrQuotedIdentifier,
      TSqlTokenType.AsciiStringLiteral,
      TSqlTokenType.UnicodeStringLiteral,
      TSqlTokenType.Identifier,
      TSqlTokenType.QuotedIdentifier,
      TSqlTokenType.SingleLineComment,
      TSqlTokenType.MultilineComment,
      TSqlTokenType.WhiteSpace,
    };

    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // Only the first offender is kept. For "id IN (SELECT x FROM t)", the violation names
      // "SELECT", and FROM is not reported.
      var notSupportedToken = FindNotAllowedTokens(whereModel.WhereClause).FirstOrDefault();
      if (notSupportedToken != null)
      {
        itemAnalysisContext.ReportViolation(new Violation(
          "WhereAttribute",
          string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.SqlTokenIsForbiddenInWhereAttributeViolationFormatMessage, notSupportedToken.Text),
          new ViolationLocation(whereModel.Node)));
      }
    }

    private static IEnumerable<TSqlParserToken> FindNotAllowedTokens(WhereClause whereClause)
    {
      // The token stream belongs to the whole parsed script, so it has to be sliced by index to
      // reach the condition's tokens.
      var searchCondition = whereClause.SearchCondition;
      // Skip drops every token before the condition, including the WHERE keyword, which is not on
      // the allow list. Take's count is measured from the where clause's first token to the
      // condition's last. Take stops early, without error, if the stream ends first.
      var tokens = searchCondition
        .ScriptTokenStream
        .Skip(searchCondition.FirstTokenIndex)
        .Take(searchCondition.LastTokenIndex - whereClause.FirstTokenIndex + 1);
      return tokens.Where(t => !AllowedTokenTypes.Contains(t.TokenType));
    }
  }
}

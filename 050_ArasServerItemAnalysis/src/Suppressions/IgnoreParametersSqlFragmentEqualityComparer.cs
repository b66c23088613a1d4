/*
 * Matches a parsed SQL query against a parsed template token by token, after dropping whitespace
 * and comments from both. Ordinary template tokens must equal the next query token in type and
 * exact text. The variables @Parameter and @ParametersList in the template stand for one constant
 * or for a comma-separated list of constants in the query. Query tokens are consumed from a queue,
 * so each parameter check moves the position at which the following template tokens are compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// The class compares SQL fragment tokens to a template ignoring template tokens with a parameter type.
    /// </summary>
    internal sealed class IgnoreParametersSqlFragmentEqualityComparer
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pattern">Sql expression of property condition used as an equality template.</param>
        public IgnoreParametersSqlFragmentEqualityComparer(TSqlFragment pattern)
        {
            _normalizedPatternTokens = pattern.ScriptTokenStream.Where(t => !HasCommentOrWhitespaceTokenType(t));
        }

        #endregion Constructors

        #region Public methods

        public bool IsQuerySuitableForPattern(TSqlFragment query)
        {
            // A queue lets a parameter check consume a varying number of tokens before the next
            // template token is compared.
            var queryTokens = new Queue<TSqlParserToken>(query.ScriptTokenStream
                .Where(t => !HasCommentOrWhitespaceTokenType(t)));

            foreach (TSqlParserToken patternToken in _normalizedPatternTokens)
            {
                // Example: template IN (@ParametersList) and query IN (1, 'a') match, because the
                // list consumes 1, the comma and 'a' and leaves the closing parenthesis for the
                // next template token.
                if (IsSingleOrMultipleValueParameter(patternToken))
                {
                    bool queryValueIsNotSuitable = !CheckValueIsSuitableForParameter(patternToken, queryTokens);

                    if (queryValueIsNotSuitable)
                    {
                        return false;
                    }

                    continue;
                }

                // If the query has fewer tokens than the template, Dequeue throws
                // InvalidOperationException rather than returning false.
                TSqlParserToken queryToken = queryTokens.Dequeue();

                if (!CheckQueryTokenIsSuitableForPatternToken(patternToken, queryToken))
                {
                    return false;
                }
            }

            // Query tokens left over after the last template token are not checked, so a longer
            // query can still match.
            return true;
        }

        #endregion
        #region Private methods

        private static bool CheckQueryTokenIsSuitableForPatternToken(TSqlParserToken patternToken,
            TSqlParserToken queryToken)
        {

            // Both type and text must match ordinally, so keywords that differ only in case do not
            // match.
            return patternToken.TokenType == queryToken.TokenType &&
                   string.Equals(patternToken.Text, queryToken.Text, StringComparison.Ordinal);
        }
        private static bool CheckValueIsSuitableForParameter(TSqlParserToken parameterToken,
            Queue<TSqlParserToken> query)
        {
            bool isSingle = IsVariableSingleValueParameter(parameterToken);

            return isSingle ? DoesValueSuiteForSingleValueParameter(query) : DoesValueSuiteForMultipleValueParameter(query);
        }

        private static bool HasVariableType(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.Variable;
        }

        private static bool HasCommentOrWhitespaceTokenType(TSqlParserToken token)
        {
            return token.TokenType == TSqlTokenType.WhiteSpace ||
                   token.TokenType == TSqlTokenType.SingleLineComment ||
                   token.TokenType == TSqlTokenType.MultilineComment;
        }

        private static bool HasConstantType(TSqlParserToken token)
        {
            // Counts string, integer and numeric literals and NULL as values; a variable, column
            // or expression in a value position fails the match.
            return token.TokenType == TSqlTokenType.AsciiStringLiteral ||
                   token.TokenType == TSqlTokenType.UnicodeStringLiteral ||
                   token.TokenType == TSqlTokenType.Integer ||
                   token.TokenType == TSqlTokenType.Numeric ||
                   token.TokenType == TSqlTokenType.Null;
        }

        private static bool IsVariableSingleValueParameter(TSqlParserToken token)
        {
            // The comparison is ordinal, so @parameter in lower case is an ordinary token that
            // must appear literally in the query.
            return token.Text.Equals(SingleValueParameterName, StringComparison.Ordinal);
        }

        private static bool IsVariableMultipleValuesParameter(TSqlParserToken token)
        {
            return token.Text.Equals(MultipleValueParameterName, StringComparison.Ordinal);
        }

        private static bool IsSingleOrMultipleValueParameter(TSqlParserToken token)
        {
            return HasVariableType(token) && (IsVariableSingleValueParameter(token) || IsVariableMultipleValuesParameter(token));
        }

        private static bool DoesValueSuiteForSingleValueParameter(Queue<TSqlParserToken> query)
        {
            // Consumes exactly one token, whatever its type, before judging it.
            TSqlParserToken constant = query.Dequeue();

            return HasConstantType(constant);
        }

        private static bool DoesValueSuiteForMultipleValueParameter(Queue<TSqlParserToken> query )
        {
            TSqlParserToken constant = query.Dequeue();

            if (!HasConstantType(constant))
            {
                return false;
            }

            // Records whether the last consumed token was a constant; the loop expects comma and
            // constant in turn and stops at the first non-comma that follows a constant.
            bool constantHasProcessed = true;

            while (query.Count > 0)
            {
                constant = query.Peek();

                if (constantHasProcessed)
                {
                    // A non-comma after a constant ends the list without being consumed, so the
                    // next template token is compared with it.
                    if (constant.TokenType != TSqlTokenType.Comma)
                    {
                        break;
                    }

                    constantHasProcessed = false;
                }
                else
                {
                    // A comma must be followed by a constant, so 1, ) fails here.
                    if (!HasConstantType(constant))
                    {
                        return false;
                    }

                    constantHasProcessed = true;
                }

                query.Dequeue();
            }

            // False only when the queue runs out right after a comma.
            return constantHasProcessed;
        }

        private readonly IEnumerable<TSqlParserToken> _normalizedPatternTokens;

        private const string SingleValueParameterName = "@Parameter";

        private const string MultipleValueParameterName = "@ParametersList";

        #endregion
    }
}

/*
 * Turns an OData $filter string into a queue of typed tokens, and defines the node types of the
 * expression tree built from them. GetExpressionTokens walks the string once, character by
 * character. It hands every bare word to ClassifyWord along with the token queued before it and
 * whether a '(' follows, so a word's kind depends on its neighbours. Every tree node exposes its
 * NodeType and the token it came from. BinaryOperationNode and UnaryOperationNode have settable
 * members, so their children can be filled in after the node is created.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Aras.Server.OData
{
    // The $filter expression: its tokens, the tree QueryOptions.BuildFilterTree folds them into,
    // and the tokenizer.
    public enum FilterTokenType { PropertyName, BinaryOperator, Constant, Null, And, Or, UnaryOperator, FunctionName, OpenParentheses, CloseParentheses }

    /// <summary>
    /// Each value is returned by exactly one node class's NodeType: BinaryOperationNode,
    /// UnaryOperationNode, FunctionCallNode, PropertyNode and ConstantNode.
    /// </summary>
    public enum FilterTreeNodeType { BinaryOperator, UnaryOperator, FunctionCall, Property, Constant }

    // Member names are the OData operators, as AML's condition attribute takes them.
    public enum BinaryOperationType { and, or, eq, ne, gt, ge, lt, le }

    /// <summary>
    /// Immutable once built. Value holds the lower-cased word for comparison operators, and, or and
    /// not. It keeps the text as written for property names, function names and bare constants, and
    /// the unquoted, unescaped text for quoted strings.
    /// </summary>
    public class FilterToken
    {
        public FilterToken(FilterTokenType type, string value)
        {
            Type = type;
            Value = value;
        }

        public FilterTokenType Type { get; }

        public string Value { get; }
    }

    public interface IFilterTreeNode
    {
        FilterTreeNodeType NodeType { get; }

        FilterToken FilterToken { get; }
    }

    public class BinaryOperationNode : IFilterTreeNode
    {
        /// <summary>
        /// Leaves every member at its default until it is set: Left, Right and FilterToken are
        /// null, and OperationType is 'and', the enum's first member.
        /// </summary>
        public BinaryOperationNode()
        {
        }

        /// <summary>
        /// The lower-cased operator words that ClassifyWord produces ("eq", "and", "or" and so on)
        /// are spelled exactly like the BinaryOperationType member names.
        /// </summary>
        public BinaryOperationNode(IFilterTreeNode left, BinaryOperationType operationType, IFilterTreeNode right, FilterToken filterToken)
        {
            Left = left;
            OperationType = operationType;
            Right = right;
            FilterToken = filterToken;
        }

        public FilterTreeNodeType NodeType => FilterTreeNodeType.BinaryOperator;

        public FilterToken FilterToken { get; set; }

        public BinaryOperationType OperationType { get; set; }

        public IFilterTreeNode Left { get; set; }

        public IFilterTreeNode Right { get; set; }
    }

    public class UnaryOperationNode : IFilterTreeNode
    {
        /// <summary>
        /// Has no constructor; NodeType is fixed, and the token and operand are assigned after
        /// creation.
        /// </summary>
        public FilterTreeNodeType NodeType => FilterTreeNodeType.UnaryOperator;

        public FilterToken FilterToken { get; set; }

        public IFilterTreeNode Expression { get; set; }
    }

    public class PropertyNode : IFilterTreeNode
    {
        public PropertyNode(string propertyName, FilterToken filterToken)
        {
            PropertyName = propertyName;
            FilterToken = filterToken;
        }

        public FilterTreeNodeType NodeType => FilterTreeNodeType.Property;

        public FilterToken FilterToken { get; }

        public string PropertyName { get; }
    }

    public class ConstantNode : IFilterTreeNode
    {
        public ConstantNode(string value, FilterToken filterToken)
        {
            Value = value;
            FilterToken = filterToken;
        }

        public FilterTreeNodeType NodeType => FilterTreeNodeType.Constant;

        public FilterToken FilterToken { get; }

        public string Value { get; }
    }

    public class FunctionCallNode : IFilterTreeNode
    {
        public FunctionCallNode(string name, FilterToken filterToken)
        {
            Name = name;
            FilterToken = filterToken;
        }

        public FilterTreeNodeType NodeType => FilterTreeNodeType.FunctionCall;

        public FilterToken FilterToken { get; }

        public string Name { get; }

        /// <summary>
        /// Arguments are kept as plain strings and start empty; the constructor sets only the name
        /// and the token.
        /// </summary>
        public IList<string> Arguments { get; } = new List<string>();
    }

    /// <summary>
    /// Splits a $filter value into tokens. Quoted strings ('' stands for one quote) become
    /// constants without their quotes; commas only separate function arguments and give no token.
    /// A bare word is a constant after a comparison operator, a function name before '(', an
    /// operator where one fits, else a property name (paths such as owned_by_id/name included).
    /// </summary>
    public static class FilterExpressionParser
    {
        /// <summary>
        /// A comparison word becomes a BinaryOperator only right after a PropertyName token;
        /// anywhere else the same word falls through to the later rules in ClassifyWord.
        /// </summary>
        private static readonly HashSet<string> ComparisonOperators = new HashSet<string> { "eq", "ne", "gt", "ge", "lt", "le" };

        /// <summary>
        /// Example: Name eq 'O''Brien' and startswith(Name,'A') gives PropertyName Name,
        /// BinaryOperator eq, Constant O'Brien, And, FunctionName startswith, OpenParentheses,
        /// PropertyName Name, Constant A and CloseParentheses. An empty string gives an empty
        /// queue.
        /// </summary>
        public static Queue<FilterToken> GetExpressionTokens(string expression)
        {
            var tokens = new Queue<FilterToken>();
            // Holds the last token queued. ClassifyWord needs it, and parentheses and quoted
            // constants update it just as words do.
            FilterToken previous = null;
            var i = 0;
            while (i < expression.Length)
            {
                var c = expression[i];
                FilterToken token = null;
                // Commas are dropped like whitespace, so function arguments are separated only by
                // where one token ends and the next begins.
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                    continue;
                }
                if (c == '(' || c == ')')
                {
                    token = new FilterToken(c == '(' ? FilterTokenType.OpenParentheses : FilterTokenType.CloseParentheses, c.ToString());
                    i++;
                }
                else if (c == '\'')
                {
                    var value = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= expression.Length)
                        {
                            // Reaching the end before a closing quote, as in 'abc, throws rather
                            // than returning a partial constant.
                            throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unterminated string in $filter: {0}", expression));
                        }
                        if (expression[i] == '\'')
                        {
                            // Two quotes in a row inside a string stand for one literal quote, so
                            // 'O''Brien' yields O'Brien; a lone quote ends the string.
                            if (i + 1 < expression.Length && expression[i + 1] == '\'')
                            {
                                value.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        value.Append(expression[i++]);
                    }
                    token = new FilterToken(FilterTokenType.Constant, value.ToString());
                }
                else
                {
                    var start = i;
                    // A word ends at whitespace, a parenthesis, a comma or a quote, so
                    // owned_by_id/name stays one word, while abc'd' splits into the word abc and
                    // the constant d.
                    while (i < expression.Length && !char.IsWhiteSpace(expression[i]) && expression[i] != '(' && expression[i] != ')' && expression[i] != ',' && expression[i] != '\'')
                    {
                        i++;
                    }
                    // The lookahead skips whitespace, so "contains (" still makes contains a
                    // function name.
                    token = ClassifyWord(expression.Substring(start, i - start), previous, NextCharIsOpenParenthesis(expression, i));
                }
                tokens.Enqueue(token);
                previous = token;
            }
            return tokens;
        }

        private static bool NextCharIsOpenParenthesis(string expression, int i)
        {
            // Starts at the character just after the word and stops at the first character that is
            // not whitespace.
            while (i < expression.Length && char.IsWhiteSpace(expression[i]))
            {
                i++;
            }
            return i < expression.Length && expression[i] == '(';
        }

        private static FilterToken ClassifyWord(string word, FilterToken previous, bool beforeParenthesis)
        {
            var lower = word.ToLowerInvariant();
            // Any word right after a comparison operator is a value, even and, or or not. The word
            // null, in any case, becomes a Null token; other words such as 5 or true stay Constant
            // with their original spelling.
            if (previous != null && previous.Type == FilterTokenType.BinaryOperator)
            {
                return new FilterToken(lower == "null" ? FilterTokenType.Null : FilterTokenType.Constant, word);
            }
            if (previous != null && previous.Type == FilterTokenType.PropertyName && ComparisonOperators.Contains(lower))
            {
                return new FilterToken(FilterTokenType.BinaryOperator, lower);
            }
            // Tested before the function-name rule, so "and(" or "not(" still yields And, Or or
            // UnaryOperator rather than FunctionName.
            if (lower == "and" || lower == "or")
            {
                return new FilterToken(lower == "and" ? FilterTokenType.And : FilterTokenType.Or, lower);
            }
            if (lower == "not")
            {
                return new FilterToken(FilterTokenType.UnaryOperator, lower);
            }
            if (beforeParenthesis)
            {
                return new FilterToken(FilterTokenType.FunctionName, word);
            }
            // Every word no earlier rule claimed ends up here, with its case kept.
            return new FilterToken(FilterTokenType.PropertyName, word);
        }
    }
}

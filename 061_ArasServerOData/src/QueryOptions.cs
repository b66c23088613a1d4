/*
 * Turns a request's query-string collection into a typed set of OData query options, checking each
 * key and value as it goes. Parse handles the top level and is reused for every nested $expand
 * item. ParseExpand splits the expand text with GetExpandOptions, turns each bracketed option list
 * into a NameValueCollection with SplitExpandCondition, and feeds that back into Parse, so nested
 * options obey the same rules. $filter text is tokenized by FilterExpressionParser and folded into
 * a node tree by BuildFilterTree. BuildFilterTree calls itself for parentheses and for the right
 * side of 'or', and calls ProcessFilterTreeFunctionNode for function calls.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Aras.Server.OData
{
    internal struct QueryOptions : IQueryOptions
    {
        /// <summary>
        /// Keys are matched against this list ignoring case. Any other key makes Parse throw
        /// NotImplementedException, including keys inside nested $expand options.
        /// </summary>
        private static readonly string[] SupportedQueryOptions =
        {
            "$count", "$select", "$expand", "$top", "$skip", "$orderby", "$filter", "$format", "lang", "$skiptoken", "$id"
        };

        /// <summary>
        /// Cache for ExpandAll; it stays null until the property is first read.
        /// </summary>
        private bool? _expandAll;

        public bool Count { get; private set; }

        public IDictionary<string, IQueryOptions> Expand { get; private set; }

        public IFilterTreeNode Filter { get; private set; }

        public ISelectStatement Select { get; set; }

        /// <summary>
        /// True when the expand map holds a "*" entry. The result is worked out on first read and
        /// stored in _expandAll, so it assumes Expand is already set, which Parse ensures by
        /// filling in an empty map.
        /// </summary>
        public bool ExpandAll => (bool)(this._expandAll ?? (this._expandAll = Expand.ContainsKey("*")));

        public Segment ID { get; private set; }

        public string Language { get; private set; }

        public string OrderBy { get; private set; }

        /// <summary>
        /// Skip and Top hold -1 when the option was absent, because Parse only stores values of
        /// zero or more.
        /// </summary>
        public int Skip { get; private set; }

        public SkipToken? SkipToken { get; private set; }

        public int Top { get; private set; }

        public NameValueCollection RawQueryOptionsCollection { get; private set; }

        internal static QueryOptions Parse(NameValueCollection queryOptions)
        {
            // Defaults are set before the loop so that options missing from the query keep them;
            // the raw collection is kept next to the parsed values.
            var parsed = new QueryOptions
            {
                ID = null,
                Top = -1,
                Skip = -1,
                RawQueryOptionsCollection = queryOptions
            };
            // Enumerating a NameValueCollection yields its keys. A repeated key appears once, and
            // its indexer returns all of its values joined by commas.
            foreach (string key in queryOptions)
            {
                // A query part without a name arrives under a null or empty key and is rejected
                // here, with its value in the message.
                if (string.IsNullOrEmpty(key))
                {
                    throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value of \"{0}\" query option(s)", queryOptions[key]));
                }
                if (!SupportedQueryOptions.Contains(key, System.StringComparer.OrdinalIgnoreCase))
                {
                    throw new System.NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Query option \"{0}\" not implemented", key));
                }
                if (key.Equals("$count", System.StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // bool.Parse accepts "true" or "false" in any case; any other text is
                        // turned into an ArgumentException naming the value.
                        parsed.Count = bool.Parse(queryOptions[key]);
                    }
                    catch (System.FormatException)
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" for \"$count\" query option", queryOptions[key]));
                    }
                }
                else if (key.Equals("$select", System.StringComparison.OrdinalIgnoreCase))
                {
                    parsed.Select = new SelectStatement(queryOptions[key]);
                }
                else if (key.Equals("$expand", System.StringComparison.OrdinalIgnoreCase))
                {
                    parsed.Expand = ParseExpand(queryOptions[key]);
                }
                else if (key.Equals("$top", System.StringComparison.OrdinalIgnoreCase))
                {
                    int num;
                    // Example: "10" gives Top 10, while "-1" or "ten" fail and throw, so -1 stays
                    // reserved for 'not given'.
                    if (int.TryParse(queryOptions[key], out num) && num >= 0)
                    {
                        parsed.Top = num;
                    }
                    else
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" for {1} query option", queryOptions[key], key));
                    }
                }
                else if (key.Equals("$skip", System.StringComparison.OrdinalIgnoreCase))
                {
                    int num;
                    // Same rule as $top: only non-negative integers are accepted, and anything
                    // else throws.
                    if (int.TryParse(queryOptions[key], out num) && num >= 0)
                    {
                        parsed.Skip = num;
                    }
                    else
                    {
                        throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid value \"{0}\" for {1} query option", queryOptions[key], key));
                    }
                }
                else if (key.Equals("$orderby", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Kept as raw text; the ordering expression is not parsed or checked here.
                    parsed.OrderBy = queryOptions[key];
                }
                else if (key.Equals("$filter", System.StringComparison.OrdinalIgnoreCase))
                {
                    var filterTokens = FilterExpressionParser.GetExpressionTokens(queryOptions[key]);
                    // The token queue is consumed by BuildFilterTree, which returns null for an
                    // empty queue.
                    parsed.Filter = BuildFilterTree(filterTokens);
                }
                else if (key.Equals("lang", System.StringComparison.OrdinalIgnoreCase))
                {
                    parsed.Language = queryOptions[key];
                }
                else if (key.Equals("$skiptoken", System.StringComparison.OrdinalIgnoreCase))
                {
                    parsed.SkipToken = new SkipToken(queryOptions[key]);
                }
                else if (key.Equals("$id", System.StringComparison.OrdinalIgnoreCase))
                {
                    var id = new Segment(queryOptions[key], SegmentType.ItemType);
                    // The value must yield a Segment with both a name and a key value; otherwise
                    // it is rejected as badly formed.
                    if (string.IsNullOrEmpty(id.SegmentName) || string.IsNullOrEmpty(id.KeyValue))
                    {
                        throw new System.ArgumentException("Invalid format of $id query option");
                    }
                    parsed.ID = id;
                }
            }

            // Select and Expand are never returned null, so callers and ExpandAll can use them
            // without checks. This default Expand map uses the Dictionary default comparer, which
            // is case-sensitive, while the map ParseExpand builds ignores case.
            if (parsed.Select == null)
            {
                parsed.Select = new SelectStatement(string.Empty);
            }
            if (parsed.Expand == null)
            {
                parsed.Expand = new Dictionary<string, IQueryOptions>();
            }
            return parsed;
        }

        /// <summary>
        /// Builds the map from each expanded name to its nested options. Example:
        /// "Owner($top=1),Creator" gives "Owner" with Top 1, and "Creator" with the defaults Parse
        /// sets for an empty collection. Keys ignore case, and a name repeated later replaces the
        /// earlier entry.
        /// </summary>
        internal static IDictionary<string, IQueryOptions> ParseExpand(string expandCondition)
        {
            var expandCollection = new Dictionary<string, IQueryOptions>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var splittedPart in GetExpandOptions(expandCondition))
            {
                var nestedObject = splittedPart.keyString;
                var nestedOptions = splittedPart.valuesString == null
                    ? new NameValueCollection()
                    : SplitExpandCondition(splittedPart.valuesString);
                expandCollection[nestedObject] = Parse(nestedOptions);
            }

            return expandCollection;
        }

        /// <summary>
        /// Lazily splits the expand text at commas outside parentheses. For each item it yields the
        /// trimmed name and the text between its first '(' and its last ')', or null when the item
        /// has no '('. Trace for "A(x),B": the ',' at index 4 is at depth 0 and yields ("A", "x");
        /// the last character yields ("B", null). Empty input yields nothing.
        /// </summary>
        internal static IEnumerable<(string keyString, string valuesString)> GetExpandOptions(string expandCondition)
        {
            var openBracketsCount = 0;
            var startOfPartIndex = 0;
            for (var i = 0; i < expandCondition.Length; i++)
            {
                if (expandCondition[i] == '(')
                {
                    openBracketsCount++;
                }
                else
                {
                    if (expandCondition[i] == ')')
                    {
                        openBracketsCount--;
                    }
                    // A final character other than '(' closes the current item, so the last item
                    // needs no trailing comma.
                    if ((openBracketsCount == 0 && expandCondition[i] == ',') || i == expandCondition.Length - 1)
                    {
                        string splittedPart;
                        if (i == expandCondition.Length - 1)
                        {
                            splittedPart = expandCondition.Substring(startOfPartIndex, expandCondition.Length - startOfPartIndex);
                        }
                        else
                        {
                            splittedPart = expandCondition.Substring(startOfPartIndex, i - startOfPartIndex);
                        }
                        var key = splittedPart.IndexOf('(') != -1 ? splittedPart.Substring(0, splittedPart.IndexOf('(')).Trim() : splittedPart.Trim();
                        if (splittedPart.IndexOf('(') != -1)
                        {
                            var values = splittedPart.Substring(splittedPart.IndexOf('(') + 1, splittedPart.LastIndexOf(')') - splittedPart.IndexOf('(') - 1);
                            yield return (key, values);
                        }
                        else
                        {
                            yield return (key, null);
                        }

                        // The next item starts just after the comma.
                        startOfPartIndex = i + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a nested option list at semicolons outside parentheses into name/value pairs.
        /// Each piece is cut at its first '=', so values may contain '='. Example:
        /// "$top=1;$expand=B($skip=2;$top=3)" gives $top → "1" and $expand → "B($skip=2;$top=3)",
        /// because the inner ';' is at depth 1.
        /// </summary>
        internal static NameValueCollection SplitExpandCondition(string expandCondition)
        {
            var result = new NameValueCollection();
            var openBracketsCount = 0;
            var previousSemicolonNumber = 0;
            for (var i = 0; i < expandCondition.Length; i++)
            {
                if (expandCondition[i] == '(')
                {
                    openBracketsCount++;
                }
                else
                {
                    if (expandCondition[i] == ')')
                    {
                        openBracketsCount--;
                    }
                    if ((openBracketsCount == 0 && expandCondition[i] == ';') || i == expandCondition.Length - 1)
                    {
                        var splittedPart = i == expandCondition.Length - 1
                            ? expandCondition.Substring(previousSemicolonNumber, expandCondition.Length - previousSemicolonNumber)
                            : expandCondition.Substring(previousSemicolonNumber, i - previousSemicolonNumber);

                        var keyValuePair = splittedPart.Split(new[] { '=' }, 2);
                        // A piece without '=' cannot form an option and is rejected.
                        if (keyValuePair.Length < 2)
                        {
                            throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid expand statement near \"{0}\"", splittedPart));
                        }
                        // Names are trimmed but values are kept as written. Add on a repeated name
                        // keeps both values, which Parse later reads joined by a comma.
                        result.Add(keyValuePair[0].Trim(), keyValuePair[1]);

                        previousSemicolonNumber = i + 1;
                    }
                }
            }
            // Brackets still open at the end, as in "$expand=B($top=1", make the whole condition
            // invalid.
            if (openBracketsCount != 0)
            {
                throw new System.ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid expand statement near \"{0}\"", expandCondition));
            }
            return result;
        }

        /// <summary>
        /// Consumes the token queue left to right and returns the root node, or null when the queue
        /// is empty. 'node' is the tree built so far, and 'unaryOperationNode' is the latest unary
        /// node, whose operand is the next node built. 'and' groups to the left, while 'or' hands
        /// all remaining tokens to a recursive call as its right side, so 'and' binds tighter: "a
        /// and b or c and d" becomes Or(And(a,b), And(c,d)).
        /// </summary>
        internal static IFilterTreeNode BuildFilterTree(Queue<FilterToken> tokens)
        {
            IFilterTreeNode node = null;
            UnaryOperationNode unaryOperationNode = null;
            while (tokens.Count > 0)
            {
                IFilterTreeNode newNode = null;
                switch (tokens.Peek().Type)
                {
                    case FilterTokenType.And:
                    case FilterTokenType.Or:
                        {
                            // An operator needs a finished left side. It is rejected at the start,
                            // or straight after another operator whose right side is still empty.
                            if (node == null || (node.NodeType == FilterTreeNodeType.BinaryOperator && ((BinaryOperationNode)node).Right == null))
                            {
                                throw new System.ArgumentException("Bad $format syntax");
                            }

                            var token = tokens.Peek();
                            // The token type name ('And' or 'Or') is mapped onto
                            // BinaryOperationType by name, ignoring case.
                            var newNode1 = new BinaryOperationNode()
                            {
                                OperationType = (BinaryOperationType)System.Enum.Parse(typeof(BinaryOperationType), token.Type.ToString(), true),
                                Left = node
                            };
                            node = newNode1;
                            tokens.Dequeue();

                            if (token.Type == FilterTokenType.Or)
                            {
                                // After this call the queue is empty, so the loop ends with the
                                // 'or' node as root.
                                newNode1.Right = BuildFilterTree(tokens);
                            }

                            break;
                        }

                    case FilterTokenType.OpenParentheses:
                        {
                            // Tokens up to the matching close parenthesis are moved into a
                            // separate queue and built on their own. Inner parentheses stay in
                            // that queue for the recursive call; only the outer pair is dropped.
                            tokens.Dequeue();
                            var subTokens = new Queue<FilterToken>();
                            var openedParentheses = 0;
                            while (tokens.Count > 0)
                            {
                                var token = tokens.Peek();
                                if (token.Type == FilterTokenType.OpenParentheses)
                                {
                                    openedParentheses++;
                                }
                                else if (token.Type == FilterTokenType.CloseParentheses)
                                {
                                    if (openedParentheses == 0)
                                    {
                                        tokens.Dequeue();
                                        break;
                                    }
                                    openedParentheses--;
                                }
                                subTokens.Enqueue(tokens.Dequeue());
                            }
                            newNode = BuildFilterTree(subTokens);
                            break;
                        }

                    case FilterTokenType.PropertyName:
                        {
                            // A comparison is read as exactly three tokens: property, operator,
                            // constant. Queue.Dequeue throws InvalidOperationException if fewer
                            // remain.
                            var property = tokens.Dequeue();
                            var @operator = tokens.Dequeue();
                            var constant = tokens.Dequeue();
                            BinaryOperationType bot;
                            // The operator text, for example "eq", must match a
                            // BinaryOperationType name, ignoring case.
                            if (!System.Enum.TryParse(@operator.Value, true, out bot))
                            {
                                throw new System.NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Binary operation {0} not implemented", @operator.Value));
                            }

                            newNode = new BinaryOperationNode(
                                new PropertyNode(property.Value, property),
                                bot,
                                new ConstantNode(constant.Value, constant),
                                @operator);

                            break;
                        }

                    case FilterTokenType.UnaryOperator:
                        // The operand is filled in by the attach step when the next node is built.
                        newNode = new UnaryOperationNode();
                        tokens.Dequeue();
                        break;

                    case FilterTokenType.FunctionName:
                        newNode = ProcessFilterTreeFunctionNode(tokens);
                        break;

                    default:
                        throw new System.ArgumentException("Bad $format syntax");
                }

                // Attach step: the first node becomes the root. Otherwise the node fills a pending
                // unary node's operand, or else the empty right side of a binary root. Trace "x eq
                // 1 and not y eq 2": And takes x as Left, the unary node becomes its Right, and
                // the y comparison becomes the unary node's operand.
                if (newNode != null)
                {
                    if (node == null)
                    {
                        node = newNode;
                    }
                    else if (unaryOperationNode != null && unaryOperationNode.Expression == null)
                    {
                        unaryOperationNode.Expression = newNode;
                    }
                    else if (node.NodeType == FilterTreeNodeType.BinaryOperator)
                    {
                        var nodeTmp = (BinaryOperationNode)node;
                        // Two operands in a row with no operator between them, such as "a eq 1 b
                        // eq 2", reach this check and are rejected.
                        if (nodeTmp.Right != null)
                        {
                            throw new System.ArgumentException("Bad $format syntax");
                        }

                        nodeTmp.Right = newNode;
                    }

                    // Remembered so that the next node built becomes its operand.
                    if (newNode.NodeType == FilterTreeNodeType.UnaryOperator)
                        unaryOperationNode = (UnaryOperationNode)newNode;
                }
            }


            return node;
        }

        /// <summary>
        /// Reads a function call: the name token, then one token taken to be the opening
        /// parenthesis, then every token up to the matching close. Tokens other than parentheses
        /// are appended as flat argument values. Example: f ( A ( B ) ) gives arguments [A, B]; the
        /// inner ')' only lowers the depth to 1, so reading continues to the final ')'.
        /// </summary>
        private static IFilterTreeNode ProcessFilterTreeFunctionNode(Queue<FilterToken> tokens)
        {
            // The skipped opening parenthesis is counted, so the loop ends at its own close.
            var openedParentheses = 1;
            var token = tokens.Dequeue();
            var functionNode = new FunctionCallNode(token.Value, token);
            tokens.Dequeue();

            do
            {
                token = tokens.Dequeue();
                if (token.Type == FilterTokenType.OpenParentheses)
                {
                    openedParentheses++;
                }
                else if (token.Type == FilterTokenType.CloseParentheses)
                {
                    openedParentheses--;
                }
                else
                {
                    functionNode.Arguments.Add(token.Value);
                }
            } while (token.Type != FilterTokenType.CloseParentheses || openedParentheses != 0);
            return functionNode;
        }
    }
}

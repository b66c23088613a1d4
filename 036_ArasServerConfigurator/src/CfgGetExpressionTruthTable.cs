/*
 * Builds a truth table for a condition expression and writes it into the response as JSON or XML.
 * Main collects the expression's distinct terms and creates a stub scope with one Boolean variable
 * per term. It rewrites the expression so that each term becomes "variable EQ TRUE", then asks a
 * solver for all combinations over those variables. Each combination becomes a bool array indexed
 * by term position. The term list and the arrays then go to WriteResultXml or WriteResultJson
 * through a delegate. Term order is shared throughout: position i in the term list, variable id i
 * and column i of every row all refer to the same term.
 */
namespace Aras.Server.Configurator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml;

    using Aras.Server.Configurator.Abstractions.Internal;
    using Aras.Server.Core;
    using Aras.Server.Core.Abstractions.Internal;
    using Aras.Server.Core.Configurator;

    internal class CfgGetExpressionTruthTable : IInternalMethod
    {
        /// <summary>
        /// Supplies the solver that enumerates combinations.
        /// </summary>
        private readonly IConfiguratorServices _configurator;
        /// <summary>
        /// Passed to the request-item lookup.
        /// </summary>
        private readonly IErrorLookup _errorLookup;

        public CfgGetExpressionTruthTable(IConfiguratorServices configurator, IErrorLookup errorLookup)
        {
            _configurator = configurator;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, Object eventData)
        {
            var requestItemXmlNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            // With no request item, nothing is written to outDom.
            if (requestItemXmlNode == null)
            {
                return;
            }

            CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException(requestItemXmlNode);

            XmlNode conditionXmlNode = requestItemXmlNode.SelectSingleNode("condition");
            CfgInternalMethodHelper.CheckNotNullAndThrowException(conditionXmlNode, "Condition node is missing");
            // An absent or unrecognised responseFormat falls back to JSON.
            var responseFormat = System.Enum.TryParse(requestItemXmlNode.GetAttribute("responseFormat"), out ResponseFormat format) ? format : ResponseFormat.JSON;

            // Both stay null when the condition text yields no expression; the writers then add
            // nothing in XML mode and write "{}" in JSON mode.
            List<ExpressionTerm> truthTable = null;
            List<bool[]> optionsForPermutations = null;
            var inputExpression = ExpressionConverter.Instance.FromXml(CfgInternalMethodHelper.GetXmlNodeFromString(conditionXmlNode.InnerText));

            if (inputExpression != null)
            {
                // Distinct relies on term equality, so a term repeated in the expression gets a
                // single column; for (A EQ x AND B EQ y) OR A EQ x the list is [A EQ x, B EQ y].
                truthTable = (inputExpression.ExpressionType != ExpressionType.Term ? (inputExpression as ExpressionLogical).InnerTerms.Distinct().ToList() : new List<ExpressionTerm> { inputExpression as ExpressionTerm });
                // For that example the scope gets variables "0" and "1".
                var scope = CreateScopeStub(truthTable.Count);
                for (var i = 0; i < truthTable.Count; i++)
                {
                    // The result is reassigned because a condition made of a single term is
                    // replaced rather than edited in place; the example becomes (0 EQ TRUE AND 1
                    // EQ TRUE) OR 0 EQ TRUE.
                    inputExpression = this.ModifyExpression(inputExpression, truthTable[i], scope.VariableList[i]);
                }

                optionsForPermutations = new List<bool[]>();
                using (var configuratorScopeSolver = _configurator.CreateSolver(scope))
                {
                    foreach (var term in configuratorScopeSolver.FindAllCombinations(scope.VariableList, inputExpression))
                    {
                        // Columns that the returned term list does not mention stay false.
                        var combination = new bool[truthTable.Count];
                        foreach (var termPermutation in term)
                        {
                            // The left operand's id is the stub variable id, which is the term's
                            // index as text, so "1 EQ FALSE" sets combination[1] to false.
                            var index = int.Parse(termPermutation.OperandLeft.GetId(), CultureInfo.InvariantCulture);
                            var value = termPermutation.OperandRight.GetId() == "TRUE";
                            combination[index] = value;
                        }

                        optionsForPermutations.Add(combination);
                    }
                }
            }

            var result = Soap.MakeBordersImplementation(outDom);

            // Only a parsed XML format selects the XML writer; every other value uses JSON.
            WriteResultDelegate writeResult = responseFormat == ResponseFormat.XML ? this.WriteResultXml : this.WriteResultJson;
            writeResult(outDom, result, truthTable, optionsForPermutations);
        }

        /// <summary>
        /// Creates one Boolean enum with TRUE and FALSE constants whose values equal their names,
        /// then adds termsCount static variables with id and name "0" to "termsCount-1", all
        /// sharing that enum. Zero terms gives an empty variable list.
        /// </summary>
        private static Scope CreateScopeStub(int termsCount)
        {
            var scope = new Scope();
            var namedConstantTrue = new NamedConstant<string>("TRUE", "TRUE");
            namedConstantTrue.SetValue(namedConstantTrue.Name);
            var namedConstantFalse = new NamedConstant<string>("FALSE", "FALSE");
            namedConstantFalse.SetValue(namedConstantFalse.Name);

            var dataTypeEnum = new Core.Configurator.Enum(DataType.Boolean)
            {
                Name = "BooleanVariable",
            };

            dataTypeEnum.AddNamedConstant(namedConstantTrue);
            dataTypeEnum.AddNamedConstant(namedConstantFalse);

            for (var i = 0; i < termsCount; ++i)
            {
                var strIndex = i.ToString(CultureInfo.InvariantCulture);
                var variable = new Variable(null, BehaviorType.Static)
                {
                    Id = strIndex,
                    Name = strIndex,
                    Enum = dataTypeEnum,
                };

                scope.VariableList.Add(variable);
            }

            return scope;
        }

        /// <summary>
        /// Walks the tree recursively, overwriting matching inner expressions in place, and returns
        /// the replacement when the node itself matches; non-matching terms come back unchanged. A
        /// matching term must use EQ with a named-constant right operand, otherwise
        /// NotSupportedException is thrown. Because Main passes every distinct term, every term of
        /// the input must have that form.
        /// </summary>
        private ExpressionBase ModifyExpression(ExpressionBase inputExpression, ExpressionTerm term, Variable variable)
        {
            if (inputExpression.ExpressionType != ExpressionType.Term)
            {
                for (var i = 0; i < inputExpression.InnerExpressions.Count; i++)
                {
                    inputExpression.InnerExpressions[i] = this.ModifyExpression(inputExpression.InnerExpressions[i], term, variable);
                }
            }
            else if (term.Equals(inputExpression))
            {
                if (term.OperandRight.OperandType != TermOperandType.NamedConstant)
                {
                    throw new NotSupportedException("The right operand of the Expression cannot be differ from the 'Named Constant' type");
                }

                if (term.Operator != TermOperator.Equal)
                {
                    throw new NotSupportedException("Term operator cannot be differ from the 'EQ' one");
                }

                return new ExpressionTerm(TermOperator.Equal, new TermOperandVariable(variable.Id), new TermOperandNamedConstant("TRUE"));
            }

            return inputExpression;
        }

        /// <summary>
        /// CR and LF are removed so the term's XML stays on one line, both in the XML text and
        /// inside the JSON string.
        /// </summary>
        private static string TermToXml(ExpressionTerm term)
        {
            return ExpressionConverter.Instance.ToXml(term).InnerXml.Replace("\r", string.Empty, StringComparison.Ordinal).Replace("\n", string.Empty, StringComparison.Ordinal);
        }

        private void WriteResultXml(XmlDocument outDom, XmlNode resultNode, List<ExpressionTerm> terms, IEnumerable<bool[]> combinations)
        {
            var tableXmlNode = (XmlElement)null;
            // The truth-table element exists only when there are terms; without it, the ?. below
            // drops every combination row.
            if (terms != null && terms.Any())
            {
                var truthTableXmlNode = outDom.CreateElement("truth-table-meta");

                var termsXmlNode = outDom.CreateElement("terms");
                var termNumber = 0;
                foreach (var term in terms)
                {
                    var termElement = outDom.CreateElement("term");
                    // order equals the column index of this term in every combination.
                    termElement.SetAttribute("order", termNumber.ToString(CultureInfo.InvariantCulture));
                    // Set as text, so the expression markup is escaped in the output.
                    termElement.InnerText = string.Format(CultureInfo.InvariantCulture, "<expression>{0}</expression>", TermToXml(term));
                    termsXmlNode.AppendChild(termElement);
                    ++termNumber;
                }

                truthTableXmlNode.AppendChild(termsXmlNode);
                resultNode.AppendChild(truthTableXmlNode);

                tableXmlNode = outDom.CreateElement("truth-table");
                resultNode.AppendChild(tableXmlNode);
            }

            if (combinations != null && combinations.Any())
            {
                foreach (var combination in combinations)
                {
                    var combinationXmlNode = outDom.CreateElement("combination");
                    foreach (var row in combination)
                    {
                        var termXmlNode = outDom.CreateElement("term");
                        // Each term child is one column in term order, "1" for true and "0" for
                        // false.
                        termXmlNode.InnerText = row ? "1" : "0";
                        combinationXmlNode.AppendChild(termXmlNode);
                    }

                    tableXmlNode?.AppendChild(combinationXmlNode);
                }
            }
        }

        private void WriteResultJson(XmlDocument outDom, XmlNode resultNode, List<ExpressionTerm> terms, IEnumerable<bool[]> combinations)
        {
            var builder = new StringBuilder();
            builder.Append('{');

            // symbol records whether a comma must precede the next item; trackTruthTable records
            // that the truth-table array was opened and must be closed below.
            bool symbol, trackTruthTable = false;
            if (terms != null && terms.Any())
            {
                builder.Append(" \"truth-table-meta\": { \"terms\": [ ");
                symbol = false;
                foreach (var term in terms)
                {
                    if (symbol)
                    {
                        builder.Append(',');
                    }
                    else
                    {
                        symbol = true;
                    }

                    // Only double quotes are escaped in the expression string.
                    builder.AppendFormat(CultureInfo.InvariantCulture, "{{ \"expression\": \"{0}\" }}", TermToXml(term).Replace("\"", "\\\"", StringComparison.Ordinal));
                }

                builder.Append(" ] }, \"truth-table\": [ ");
                trackTruthTable = true;
            }

            if (combinations != null && combinations.Any())
            {
                symbol = false;
                foreach (var combination in combinations)
                {
                    if (symbol)
                    {
                        builder.Append(',');
                    }
                    else
                    {
                        symbol = true;
                    }

                    #pragma warning disable CA1845
                    // A row [true, false] becomes "[1, 0]"; with two terms the whole text reads {
                    // "truth-table-meta": { "terms": [ {...},{...} ] }, "truth-table": [ [1, 0] ]
                    // }.
                    builder.Append("[" + string.Join(", ", combination.Select(b => b ? "1" : "0")) + "]");
                    #pragma warning restore CA1845
                }
            }

            if (trackTruthTable)
            {
                builder.Append(" ] ");
            }

            builder.Append('}');

            // The JSON is stored as the result node's text, so it is XML-escaped inside the
            // response.
            resultNode.InnerText = builder.ToString();
        }

        /// <summary>
        /// The shared signature lets Main choose a writer once and call it the same way.
        /// </summary>
        private delegate void WriteResultDelegate(XmlDocument outDom, XmlNode resultNode, List<ExpressionTerm> terms, IEnumerable<bool[]> combinations);
    }
}

/*
 * Reports the terms of a condition that the minimizer drops. Main decodes the condition from XML
 * text in the request, minimizes it with ExpressionMinimizer and compares the original terms with
 * the minimized ones. Each leftover term is written to the response as a variable element holding
 * a named_constant element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	/// <summary>
	/// Server method is used to get the terms of a condition that are dropped when the condition is minimized.
	/// </summary>
	internal class CfgGetUselessTerms : IInternalMethod
	{
		private readonly IErrorLookup _errorLookup;

		#region Constructors

		public CfgGetUselessTerms(IErrorLookup errorLookup)
		{
			_errorLookup = errorLookup;
		}

		#endregion Constructors

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var methodItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			XmlNode conditionNode = methodItem.SelectSingleNode(ConfiguratorSchema.Node.Condition);
			if (conditionNode == null)
				throw new InnovatorServerException("Condition node is missing");

			// The condition node's text holds encoded expression XML, which is parsed into its own
			// node before conversion.
			ExpressionBase baseExpression = ExpressionConverter.Instance.FromXml(CfgInternalMethodHelper.GetXmlNodeFromString(conditionNode.InnerText));

			// Returning here writes no result container into outDom.
			if (baseExpression == null)
				return;

			var expressionMinimizer = new ExpressionMinimizer(baseExpression);
			ExpressionLogical minimizedExpression = expressionMinimizer.GetMinimizedExpression();

			List<ExpressionTerm> uselessTerms = GetUselessTerms(baseExpression, minimizedExpression);
			PopulateXmlResult(outDom, uselessTerms);
		}

		private static List<ExpressionTerm> GetUselessTerms(ExpressionBase baseExpression, ExpressionLogical minimizedExpression)
		{
			List<ExpressionTerm> innerTerms;
			// A lone term is not an ExpressionLogical, so it is wrapped in a one-item list and
			// compared the same way as a compound condition.
			if (baseExpression.ExpressionType != ExpressionType.Term)
			{
				innerTerms = (baseExpression as ExpressionLogical).InnerTerms;
			}
			else
			{
				innerTerms = new List<ExpressionTerm>();
				innerTerms.Add(baseExpression as ExpressionTerm);
			}

			// Comparison relies on ExpressionTerm equality. With original terms {t1, t2, t3} and
			// minimized terms {t1}, the result is {t2, t3}.
			IEnumerable<ExpressionTerm> baseTerms = innerTerms.Distinct();
			IEnumerable<ExpressionTerm> minimizedTerms = minimizedExpression.InnerTerms.Distinct();
			List<ExpressionTerm> result = baseTerms.Except(minimizedTerms).ToList();
			return result;
		}

		/// <summary>
		/// Result format: variable(id=variable_id) => named_constant(id=named_constant_id)
		/// </summary>
		private static void PopulateXmlResult(XmlDocument outDom, List<ExpressionTerm> uselessTerms)
		{
			// The container is created even for an empty list, so no dropped terms gives an empty
			// result.
			XmlElement resultContainer = Soap.MakeBordersImplementation(outDom);

			foreach (var term in uselessTerms)
			{
				var variableNode = outDom.CreateElement(OutputResponseXmlNames.Variable);
				// The left operand supplies the variable id and the right operand the named
				// constant id.
				variableNode.SetAttribute(OutputResponseXmlNames.Id, term.OperandLeft.GetId());

				var namedConstantNode = outDom.CreateElement(OutputResponseXmlNames.NamedConstant);
				namedConstantNode.SetAttribute(OutputResponseXmlNames.Id, term.OperandRight.GetId());

				variableNode.AppendChild(namedConstantNode);

				resultContainer.AppendChild(variableNode);
			}
		}
	}
}

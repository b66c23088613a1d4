using Aras.IOM;
using Aras.Server.Configurator.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Configurator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Aras.Server.Configurator
{
	/// <summary>
	/// Server method is used to find intersecting combinations of expressions within the target scope.
	/// </summary>
	internal class CfgGetIntersectingExpressions : IInternalMethod
	{
		private readonly Innovator _innovator;
		private readonly IConfiguratorServices _configurator;
		private readonly IErrorLookup _errorLookup;
		private readonly IScopeResolverModule _scopeResolver;

		#region Constructors

		public CfgGetIntersectingExpressions(IConfiguratorServices configurator, IErrorLookup errorLookup, IScopeResolverModule scopeResolver, IServerConnection serverConnection)
		{
			_innovator = new Innovator(serverConnection);
			_configurator = configurator;
			_errorLookup = errorLookup;
			_scopeResolver = scopeResolver;
		}

		#endregion Constructors

		#region IntersectionFindingImplementation

		/// <summary>
		/// <para>
		/// "cartesian-product": A cartesian product is a mathematical operation that returns a set
		/// from multiple sets. In this implementation, it returns Expression combinations
		/// whose values that are tuples belonging to those sets.
		/// </para>
		/// <para>
		/// "cartesian-square": A cartesian square is a method of cartesian product
		/// where combinations are calculated within a single set (vs with each other).
		/// </para>
		/// <para>
		/// "caching" set: a set of expressions that are expected to be cached by the client.
		/// They will not be included in the result, but their tuples will be used for finding intersecting
		/// combinations with each other and other expressions.
		/// </para>
		/// <para>
		/// "not-caching" set: a set of expressions that are expected to not be cached by the client.
		/// Only those expressions are included in the combinations this server method returns.
		/// </para>
		/// </summary>
		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			var methodItem = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			CfgInternalMethodHelper.VerifyItemIsMethodItemTypeAndThrowException(methodItem);
			CfgInternalMethodHelper.CheckNotNullAndThrowException(methodItem.SelectSingleNode(ConfiguratorSchema.Properties.TargetScope), "'targetScope' node must be provided");

			List<XmlNode> setNodes;
			Func<Scope, List<XmlNode>, IEnumerable<IEnumerable<IncomingExpression>>> findIntersectingCombinations;

			// getting builder method type
			XmlNode cartesianProductNode = methodItem.SelectSingleNode(ConfiguratorSchema.NodeName.CartesianProduct);
			if (cartesianProductNode != null)
			{
				setNodes = cartesianProductNode.ChildNodes.Cast<XmlNode>().ToList();
				// At least two sets are required because one set becomes the not-cached set. The
				// remaining sets form the cached corteges it is combined with.
				if (setNodes.Count < 2)
					throw new InnovatorServerException($"'{ConfiguratorSchema.NodeName.CartesianProduct}' node must have at least two sets");
				findIntersectingCombinations = GetCartesianProductIntersectingCombinations;
			} else {
				var cartesianSquareNode = methodItem.SelectSingleNode(ConfiguratorSchema.NodeName.CartesianSquare);
				CfgInternalMethodHelper.CheckNotNullAndThrowException(cartesianSquareNode, $"'{ConfiguratorSchema.NodeName.CartesianProduct}' or '{ConfiguratorSchema.NodeName.CartesianSquare}' node must be provided");
				setNodes = cartesianSquareNode.ChildNodes.Cast<XmlNode>().ToList();
				if (setNodes.Count < 2)
					throw new InnovatorServerException($"'{ConfiguratorSchema.NodeName.CartesianSquare}' node must have at least two expressions");
				findIntersectingCombinations = GetCartesianSquareIntersectingCombinations;
			}

			// Find out what output format is required by the client code.
			// "responseFormat" is not required to simplify switching to JSON from XML output.
			// Default to JSON.
			if (!System.Enum.TryParse(methodItem.GetAttribute("responseFormat"), out ResponseFormat outputFormat))
				outputFormat = ResponseFormat.JSON;

			// The JSON writer appends comma-separated tuple fragments to the result node's
			// InnerText. The closing step below wraps them in brackets, so the two must stay
			// paired.
			var ExtendResultWithTuple = outputFormat == ResponseFormat.JSON ? (Action<XmlElement, IEnumerable<IncomingExpression>>)WriteoutIntersectionsInJson
																			: (Action<XmlElement, IEnumerable<IncomingExpression>>)WriteoutIntersectionsInXml;
			var resultNode = Soap.MakeBordersImplementation(outDom);

			var scopeItem = _innovator.getItemInDom(inDom).getPropertyItem(ConfiguratorSchema.Properties.TargetScope);
			var scope = _scopeResolver.BuildScope(scopeItem);
			foreach (var setTuple in findIntersectingCombinations(scope, setNodes))
				ExtendResultWithTuple(resultNode, setTuple);

			// This turns the accumulated fragments into one JSON array. With two tuples the text
			// becomes [[{"id":"a"}],[{"id":"b"}]]. With no tuples it is "[]".
			if (outputFormat == ResponseFormat.JSON)
				resultNode.InnerText = '[' + resultNode.InnerText + ']';
		}

		/// <summary>
		/// Returns IncomingExpression combinations whose values that are tuples belonging to cartesian product of the passed sets.
		/// It is assumed that expressions are sorted so that the first expression in each SET is the most possible
		/// to be requested by the client, the second expression is the second one and so one.
		/// This method find intersecting combinations only of expressions from set(s) that are expected being NOT cached by the client.
		/// For example, the set of all possible rule expressions of any GMR is cached by the client. We need to find intersecting combinations
		/// only of user filters (expressions) and rules of the GMR.
		/// </summary>
		/// <remarks>
		/// Passed sets are expected to be sorted by an algorithm that take in count which expressions are more possible to be requested by the client.
		/// </remarks>
		private IEnumerable<IEnumerable<IncomingExpression>> GetCartesianProductIntersectingCombinations
			(Scope scope, List<XmlNode> setNodes)
		{
			// Find the set with max size.
			int sizeOfLargestSetIndex = 0;
			// The largest set is treated as the not-cached set. Because the comparison uses >=,
			// ties go to the later set. For sizes 3, 5, 5 the set at index 2 is chosen.
			XmlNode setWithMaxSize = setNodes[sizeOfLargestSetIndex];
			for (int setIndex = 1; setIndex < setNodes.Count; setIndex++)
			{
				var set = setNodes[setIndex];
				if (set.ChildNodes.Count >= setWithMaxSize.ChildNodes.Count)
				{
					sizeOfLargestSetIndex = setIndex;
					setWithMaxSize = set;
				}
			}
			// After this call, setNodes will contain only cached sets.
			setNodes.RemoveAt(sizeOfLargestSetIndex);

			// Get all possible combinations of expressions from cached sets.
			var cacheExpressionCorteges = GetExpressionCorteges(setNodes);

			var expressionsFromNotCachedSetWithMaxSize = setWithMaxSize.ChildNodes.Cast<XmlNode>().Select(expression => new IncomingExpression(expression)).ToList();

			// The solver is disposed when this block ends. The callee builds concrete lists before
			// returning, so no lazy evaluation reaches the disposed solver.
			using (var scopeSolver = _configurator.CreateSolver(scope))
			{
				var filterVariables = GetFilterVariablesForFindingIntersections(scope);
				return FindIntersectingCombinationsForCorteges(cacheExpressionCorteges, expressionsFromNotCachedSetWithMaxSize, 
					scopeSolver, filterVariables, sizeOfLargestSetIndex);
			}
		}

		/// <summary>
		/// Returns IncomingExpression combinations whose values that are tuples belonging to cartesian square of the passed expressions.
		/// Each expression is combined only with the expressions that follow it.
		/// </summary>
		private IEnumerable<IEnumerable<IncomingExpression>> GetCartesianSquareIntersectingCombinations
			(Scope scope, List<XmlNode> expressionNodes)
		{
			// Each pair (i, j) with i < j is checked once. With n expressions there are at most
			// n(n-1)/2 results; for 4 expressions that is 6.
			var intersectingCombinations = new List<List<IncomingExpression>>();
			var notCachingExpressions = expressionNodes.Select(expression => new IncomingExpression(expression)).ToList();

			using (var scopeSolver = _configurator.CreateSolver(scope))
			{
				var filterVariables = GetFilterVariablesForFindingIntersections(scope);

				// Note that this is a square of the specified expression set, which means that
				// expressions do not required combining with themselves.
				// Sets intersection finding algorithm expects that a single element argument is passed so that
				// the loop is until the second to last element.
				for (int notCachingExpressionIndexInCombination = 0; notCachingExpressionIndexInCombination < notCachingExpressions.Count - 1; notCachingExpressionIndexInCombination++)
				{
					// No insert index is passed here, so it defaults to the cortege length of 1.
					// Each result is therefore ordered as [earlier expression, later expression].
					intersectingCombinations.AddRange(
						FindIntersectingCombinationsForCortege(new[] { notCachingExpressions[notCachingExpressionIndexInCombination] },
															   notCachingExpressions.SkipByIndex(notCachingExpressionIndexInCombination + 1),
															   scopeSolver, filterVariables));
				}
			}
			return intersectingCombinations;
		}

		/// <summary>
		/// Gets variable that are used for finding intersections. This is supposed to be used as a filter.
		/// </summary>
		private static List<Variable> GetFilterVariablesForFindingIntersections(Scope scope)
		{
			// When the scope has no variables, null is passed on to the solver as the filter
			// variable list.
			return scope.VariableList.Count > 0
				// Only the first variable from incoming scope is used for expressions' intersection finding because
				// only expressions from the current scope are expected to be found their intersections.
				// Expressions from other scopes could not intersect with incoming already.
				? new List<Variable> { scope.VariableList.First() }
				: null;
		}

		/// <summary>
		/// Returns all possible IncomingExpression combinations whose values that are tuples belonging to cartesian product of the passed sets.
		/// This method is a helper-method to Minimize code-duplication.
		/// </summary>
		/// <remarks>
		/// This kind of SOAP API has been selected for giving the client opportunity to cache "cachingSet(s)" up to some time to not lose them per every call.
		/// </remarks>
		/// <param name="cortegesWithoutExpressionFromNotCachingSet">Corteges of expressions from caching sets.</param>
		/// <param name="expressionsFromNotCachingSet">Set that does not save all possible combinations by the client.</param>
		/// <param name="scopeSolver">Solver of the current filter-scope.</param>
		/// <param name="intersectionFilterVariables">All variables that can be used in filter scope.</param>
		/// <param name="notCachingExpressionIndexInCombination">The index of the expression from the set which is required for combining during any introspections.</param>
		/// <returns>All possible IncomingExpression combinations that will not contact any expression from caching sets or the single set passed as an argument.</returns>
		private static IEnumerable<IEnumerable<IncomingExpression>> FindIntersectingCombinationsForCorteges
			(IEnumerable<IReadOnlyList<IncomingExpression>> cortegesWithoutExpressionFromNotCachingSet,
			 IEnumerable<IncomingExpression> expressionsFromNotCachingSet, IScopeSolver scopeSolver,
			 List<Variable> intersectionFilterVariables, int notCachingExpressionIndexInCombination)
		{
			var intersectingCombinations = new List<List<IncomingExpression>>();
			foreach (var expressionListWithoutExpressionFromNotCachingSet in cortegesWithoutExpressionFromNotCachingSet)
				intersectingCombinations.AddRange(
					FindIntersectingCombinationsForCortege(expressionListWithoutExpressionFromNotCachingSet, expressionsFromNotCachingSet,
														   scopeSolver, intersectionFilterVariables, notCachingExpressionIndexInCombination));
			return intersectingCombinations;
		}

		/// <returns>All possible IncomingExpression combinations that will not contact any expression from caching sets or the single set passed as an argument.</returns>
		private static IEnumerable<List<IncomingExpression>> FindIntersectingCombinationsForCortege
			(IReadOnlyList<IncomingExpression> cortegeWithoutExpressionFromNotCachingSet,
			 IEnumerable<IncomingExpression> expressionsFromNotCachingSet, IScopeSolver scopeSolver,
			 List<Variable> intersectionFilterVariables,
			 int? notCachingExpressionIndexInCombination = null)
		{
			var intersectingCombinations = new List<List<IncomingExpression>>();

			// The condition is replaced for every cortege. It must be set before the loop, because
			// every not-cached expression is tested against this cortege alone.
			scopeSolver.Condition = AggregateExpressions(cortegeWithoutExpressionFromNotCachingSet);

			var insertingIndex = notCachingExpressionIndexInCombination ?? cortegeWithoutExpressionFromNotCachingSet.Count;

			// Every non-cached expression must have all combinations with all cached expressions of each cached sets.
			// For example, consider the case when filter expression can be combined with two GMRs' rules.
			// To find intersections, we have to find all intersections of incoming filter expression with first GMR rules,
			// with second GMR rules and, then, find intersections of those variants.
			foreach (var notCachingExpression in expressionsFromNotCachingSet)
			{
				var customExpression = notCachingExpression.Expression;
				// A combination is kept as soon as the solver yields at least one solution for the
				// condition and this expression.
				if (scopeSolver.FindAllCombinations(intersectionFilterVariables, customExpression).Any())
				{
					// The not-cached expression is placed at insertingIndex, with the cortege
					// members around it. For cortege [a, c] and index 1 the result is [a, x, c].
					var intersectingCombination = new List<IncomingExpression>(cortegeWithoutExpressionFromNotCachingSet.Count + 1);
					for (int i = 0; i < insertingIndex; i++)
						intersectingCombination.Add(cortegeWithoutExpressionFromNotCachingSet[i]);
					intersectingCombination.Add(notCachingExpression);
					for (int i = insertingIndex; i < cortegeWithoutExpressionFromNotCachingSet.Count; i++)
						intersectingCombination.Add(cortegeWithoutExpressionFromNotCachingSet[i]);
					intersectingCombinations.Add(intersectingCombination);
				}
			}
			return intersectingCombinations;
		}

		/// <returns>Cartesian products of corteges whose values a set of corteges.</returns>
		/// <exception cref="InnovatorServerException">Thrown when one of the passed sets has no expressions.</exception>
		private static List<List<IncomingExpression>> GetExpressionCorteges(IReadOnlyList<XmlNode> setNodes)
		{
			List<List<IncomingExpression>> resultExpressionTuples = new List<List<IncomingExpression>>();
			// Sets are walked from last to first and each expression is prepended. This keeps
			// tuples in set order. Sets {a1, a2} and {b1, b2, b3} give 6 tuples, ordered a1b1,
			// a1b2, a1b3, a2b1, and so on.
			for (int i = setNodes.Count - 1; i >= 0; i--)
			{
				XmlNodeList expressionSet = setNodes[i].ChildNodes;
				int setSize = expressionSet.Count;
				// An empty set would make the whole product empty, so it is rejected instead.
				if (setSize < 1)
					throw new InnovatorServerException($"'{ConfiguratorSchema.CartesianNodeName.SetNode}' nodes must have at least a single expression");
				if (resultExpressionTuples.Count > 0)
				{
					// A set with one expression only prepends to the existing tuples in place, and
					// one instance is shared by all of them.
					if (setSize == 1)
					{
						var expression = new IncomingExpression(expressionSet[0]);
						foreach (var expressionList in resultExpressionTuples)
							expressionList.Insert(0, expression);
					} else {
						var resultTuples = resultExpressionTuples;
						// The capacity is the exact product size. For 3 existing tuples and a set
						// of 4 it is 12.
						resultExpressionTuples = new List<List<IncomingExpression>>(resultTuples.Count * setSize);
						foreach (XmlNode expressionFromSet in expressionSet)
						{
							var expression = new IncomingExpression(expressionFromSet);
							foreach (var tuple in resultTuples)
							{
								var expressionList = new List<IncomingExpression>(tuple.Count + 1);
								expressionList.Add(expression);
								expressionList.AddRange(tuple);
								resultExpressionTuples.Add(expressionList);
							}
						}
					}
				} else {
					// The last set seeds the list with one-element tuples that the earlier sets
					// are prepended to.
					resultExpressionTuples.Capacity = setSize;
					foreach (XmlNode setItem in expressionSet)
					{
						var expressionList = new List<IncomingExpression> { new IncomingExpression(setItem) };
						resultExpressionTuples.Add(expressionList);
					}
				}
			}
			return resultExpressionTuples;
		}

		/// <summary>
		/// Aggregates the passed expression into single logical expression by "AND" operator.
		/// </summary>
		/// <remarks>
		/// This method will be usually used to create a filter when searching intersection between GMR rules
		/// and an incoming filter. Note that GMR rules could be defined by multiple rules and it is right logically,
		/// but filter like "A == B || A != D" is not expected by business logic creating GMRs so we are aggregating by "AND".
		/// </remarks>
		private static ExpressionBase AggregateExpressions(IReadOnlyList<IncomingExpression> cortege)
		{
			// The cortege members are joined by AND, so the condition holds only when every cached
			// expression holds together.
			var filter = new ExpressionLogical(ExpressionType.Conjunction);
			filter.InnerExpressions.Capacity = cortege.Count;
			filter.InnerExpressions.AddRange(cortege.Select(incomingExpression => incomingExpression.Expression));
			return filter;
		}


		// ---- Helpers ----

		private static void WriteoutIntersectionsInXml(XmlElement resultNode, IEnumerable<IncomingExpression> cortege)
		{
			// Each call appends one cortege element holding an expression element per member,
			// which carries only its id.
			using (var xmlWriter = resultNode.CreateNavigator().AppendChild())
			{
				xmlWriter.WriteStartElement(OutputResponseXmlNames.Cortege);
				foreach (var innerExpression in cortege)
				{
					xmlWriter.WriteStartElement(OutputResponseXmlNames.Expression);
					// Client code can just translate parsing XmlError into JsonError, no need to switch.
					xmlWriter.WriteAttributeString(OutputResponseXmlNames.Id, innerExpression.Id);
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
		}

		private static void WriteoutIntersectionsInJson(XmlElement resultNode, IEnumerable<IncomingExpression> cortege)
		{
			var jsonBuilder = new StringBuilder();
			jsonBuilder.Append('[');
			var startAppending = false;
			foreach (var innerExpressionId in cortege)
			{
				if (startAppending)
				{
					jsonBuilder.Append(',');
				} else
					startAppending = true;

				jsonBuilder.Append("{\"" + ConfiguratorSchema.Properties.Id + "\":\"" + innerExpressionId.Id + "\"}");
			}
			jsonBuilder.Append(']');
			// The separator is added only when earlier fragments exist, so the first tuple has no
			// leading comma.
			resultNode.InnerText = 
				resultNode.InnerText + (resultNode.InnerText.Length > 0 ? "," : string.Empty) + jsonBuilder;
		}

		#endregion IntersectionFindingImplementation

		/// <summary>
		/// Helping class for defining encoded expressions from Xml.
		/// </summary>
		private class IncomingExpression
		{
			internal string Id { get; private set; }
			internal ExpressionBase Expression { get; private set; }

			internal IncomingExpression(XmlNode incomingExpressionNode)
			{
				// This extra inner XmlDocument is required for not extending the incoming Xml with XML or JS-specific symbols.
				var expressionNode = CfgInternalMethodHelper.GetXmlNodeFromString(incomingExpressionNode.InnerText);
				if (!ConfiguratorSchema.Node.Expression.Equals(expressionNode?.Name, StringComparison.OrdinalIgnoreCase))
					throw new InnovatorServerException($"Inner encoded '{ConfiguratorSchema.Node.Expression}' is required");
				Expression = ExpressionConverter.Instance.FromXml(expressionNode);
				// Id stays null when the node has no "id" attribute.
				Id = incomingExpressionNode.Attributes["id"]?.Value;
			}
		}
	}
}

/*
 * Finds which tuples of expressions, one taken from each input set, can hold together. The
 * recursive GetExpressionCorteges builds every tuple of the sets in order, and
 * CalculateIntersecting joins each tuple into one conjunction and keeps the tuple when the solver
 * finds at least one combination for it. The solver's Condition is saved into a field before the
 * search and written back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core.Configurator;


namespace Aras.Server.Configurator
{
	internal class ExpressionSetElement
	{
		internal string Id { get; private set; }
		internal ExpressionBase Expression { get; private set; }

		internal ExpressionSetElement(string id, ExpressionBase expression)
		{
			Id = id;
			Expression = expression ?? throw new ArgumentNullException(nameof(expression));
		}
	}

	internal class ExpressionSetsCalculator
	{
		private readonly IScopeSolver _solver;
		
		private ExpressionBase _solverConditionState;

		internal ExpressionSetsCalculator(IScopeSolver solver)
		{
			_solver = solver ?? throw new ArgumentNullException("solver");
		}

		internal IEnumerable<IEnumerable<ExpressionSetElement>> CalculateIntersecting(IEnumerable<IEnumerable<ExpressionSetElement>> expressionSets)
		{
			if (expressionSets == null)
			{
				throw new ArgumentNullException("expressionSets");
			}

			// As an iterator, this save and the null check run at the first MoveNext, and the
			// finally block restores the condition when enumeration ends or the enumerator is
			// disposed early.
			SaveSolverConditionStateLocally();

			try
			{
				// Only the scope's first variable is passed to the solver, or null when there is
				// no scope or it lists no variables.
				var variableList = _solver.Scope?.VariableList.Any() == true
					? new List<Variable>(new Variable[] { _solver.Scope.VariableList.First() }) : null;

				var expressionSetCorteges = GetExpressionCorteges(expressionSets);

				foreach (var expressionSetCortege in expressionSetCorteges)
				{
					var expression = new ExpressionLogical(ExpressionType.Conjunction);
					expression.InnerExpressions.AddRange(expressionSetCortege.Select(element => element.Expression));

					if (_solver.FindAllCombinations(variableList, expression).Any())
					{
						yield return expressionSetCortege;
					}
				}
			}
			finally
			{
				RestoreSolverConditionStateFromLocal();
			}
		}

		/// <summary>
		/// Builds the Cartesian product recursively, putting each element of the first set in front
		/// of every tuple of the remaining sets: {a,b},{c},{d,e} yields [a,c,d], [a,c,e], [b,c,d],
		/// [b,c,e].
		/// </summary>
		private static IEnumerable<IEnumerable<ExpressionSetElement>> GetExpressionCorteges(IEnumerable<IEnumerable<ExpressionSetElement>> expressionSets)
		{
			var firstSet = expressionSets.FirstOrDefault();
			if (firstSet == null)
			{
				// empty collection of sets
				yield break;
			}
			if (!firstSet.Any())
			{
				throw new ArgumentException("Each set must have at least the one element");
			}

			var nestedExpressionSets = expressionSets.Skip(1);
			var nestedExpressionCorteges = GetExpressionCorteges(nestedExpressionSets);
			// Any() runs the same checks one level down, so an empty set at any position throws
			// before the first tuple is produced. The nested tuples are built again for each
			// element of the first set.
			bool nestedExpressionCortegesExist = nestedExpressionCorteges.Any();

			foreach (var expressionSetElement in firstSet)
			{
				if (nestedExpressionCortegesExist)
				{
					foreach (var expressionSetCortege in nestedExpressionCorteges)
					{
						var cortege = new List<ExpressionSetElement> { expressionSetElement };
						cortege.AddRange(expressionSetCortege);
						yield return cortege;
					}
					continue;
				}

				var newCortege = new List<ExpressionSetElement> { expressionSetElement };
				yield return newCortege;
			}
		}

		private void SaveSolverConditionStateLocally()
		{
			_solverConditionState = _solver.Condition;
		}

		private void RestoreSolverConditionStateFromLocal()
		{
			_solver.Condition = _solverConditionState;
		}
	}
}

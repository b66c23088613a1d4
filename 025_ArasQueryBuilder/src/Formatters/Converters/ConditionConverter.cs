using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Aras.QueryBuilder.Formatters.Converters
{
	internal static class ConditionConverter
	{
		internal static List<string> GetConstants(Expression condition)
		{
#if NET35
			List<string> constants = new List<string>();
#else
			List<string> constants = [];
#endif
			ResolveCondition(condition, constants);
			return constants.Distinct().ToList();
		}

		private static void PopulateReferencePathValue(string referencePathPattern, List<string> constants)
		{
			List<string> referencePathVariants = PatternToListStringConverter.Convert(referencePathPattern);
			constants.AddRange(referencePathVariants);
		}
		
#if NET35
		private static Expression? ResolveCondition(Expression? condition, List<string> constants)
#else
		private static Expression? ResolveCondition(Expression? condition, List<string> constants)
#endif
		{
			Expression? resultExpression = condition;
			
			if (condition == null)
			{
				return resultExpression;
			}
			
			Func<GroupExpression, Expression, GroupExpression> aggregatingFunction = (r, exp) =>
			{
				r.Add(ResolveCondition(exp, constants));
				return r;
			};

			if (condition is AndExpression andExpression)
			{
				resultExpression = andExpression.Aggregate<Expression, GroupExpression>(new AndExpression(), aggregatingFunction);
			}
			else if (condition is OrExpression orExpression)
			{
				resultExpression = orExpression.Aggregate<Expression, GroupExpression>(new OrExpression(), aggregatingFunction);
			}
			else if (condition is NotExpression notExpression)
			{
				resultExpression = new NotExpression(ResolveCondition(notExpression.Expression, constants));
			}
			else if (condition is EqualExpression or NotEqualExpression)
			{
				BinaryExpression binaryExpression = (BinaryExpression)condition;
				resultExpression = binaryExpression;

				Value firstOp = binaryExpression.FirstOperand;
				Value secondOp = binaryExpression.SecondOperand;

				bool isFirstOpExecutionPath = IsExecutionPathProperty(firstOp);
				bool isSecondOpExecutionPath = IsExecutionPathProperty(secondOp);

				string? firstAsConst = GetAsConst(firstOp);
				string? secondAsConst = GetAsConst(secondOp);

				if (!isFirstOpExecutionPath && !isSecondOpExecutionPath)
				{
					return resultExpression;
				}

				if (isFirstOpExecutionPath && secondAsConst != null)
				{
					PopulateReferencePathValue(secondAsConst, constants);
					return resultExpression;
				}

				if (isSecondOpExecutionPath && firstAsConst != null)
				{
					PopulateReferencePathValue(firstAsConst, constants);
					return resultExpression;
				}
				
				// The right condition is not supported.
				return null;
			}
			else if (condition is GreaterExpression or LessExpression or GreaterOrEqualExpression or LessOrEqualExpression or LikeExpression)
			{
				// The right condition is not supported.
				return null;
			}
			
			return resultExpression;
		}

		private static string? GetAsConst(Value value)
		{
			return (value as Constant) ?.Value;
		}

		private static bool IsExecutionPathProperty(Value firstOp)
		{
			return string.Equals(
				(firstOp as Property)?.QueryItemProperty?.Name, "QB_query_reference_path",
				StringComparison.Ordinal);
		}
	}
}

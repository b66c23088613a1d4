/*
 * Replaces aggregate operands of binary and unary query expressions with generated aggregate
 * properties. Each new property is registered in the given CacheProperties, and the caller
 * supplies the constructor that builds a property from an aggregate and a unique suffix.
 */
using System;
using System.Globalization;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class ExpressionTransformer
	{
		internal static BinaryExpression GetExpressionAndUpdateCachePropertiesIfNeed<TAggregate, TAggregateProperty>(BinaryExpression expression, CacheProperties cacheProperties, Func<TAggregate, string, TAggregateProperty> propertyConstructor)
			where TAggregate : Aggregate
			where TAggregateProperty : AggregateProperty
		{
			// Expressions without an aggregate operand are returned as they are.
			var shouldTransform = expression.FirstOperand is TAggregate || expression.SecondOperand is TAggregate;
			if (shouldTransform)
			{
				TAggregateProperty firstOperandProperty = null;
				TAggregateProperty secondOperandProperty = null;

				if (expression.FirstOperand is TAggregate firstOperand)
				{
					// The suffix is the count read before Add. With two properties already
					// registered, the first operand gets "2", and the second operand's suffix is
					// read after that Add.
					var uniquePropertySuffix = cacheProperties.AggregatePropertiesCount.ToString(CultureInfo.InvariantCulture);
					firstOperandProperty = propertyConstructor.Invoke(firstOperand, uniquePropertySuffix);
					cacheProperties.Add(firstOperandProperty);
				}

				if (expression.SecondOperand is TAggregate secondOperand)
				{
					var uniquePropertySuffix = cacheProperties.AggregatePropertiesCount.ToString(CultureInfo.InvariantCulture);
					secondOperandProperty = propertyConstructor.Invoke(secondOperand, uniquePropertySuffix);
					cacheProperties.Add(secondOperandProperty);
				}

				// Only operands that were aggregates are swapped for their Property, and the other
				// operand is kept.
				expression = QueryExecutor.ReplaceExpressionArguments(expression, (Value)firstOperandProperty?.Property ?? expression.FirstOperand, (Value)secondOperandProperty?.Property ?? expression.SecondOperand);
			}

			return expression;
		}

		internal static UnaryExpression GetExpressionAndUpdateCachePropertiesIfNeed<TAggregate, TAggregateProperty>(UnaryExpression expression, CacheProperties cacheProperties, Func<TAggregate, string, TAggregateProperty> propertyConstructor)
			where TAggregate : Aggregate
			where TAggregateProperty : AggregateProperty
		{
			if (expression.Value is TAggregate value)
			{
				TAggregateProperty existsProperty = null;

				var uniquePropertySuffix = cacheProperties.AggregatePropertiesCount.ToString(CultureInfo.InvariantCulture);
				existsProperty = propertyConstructor.Invoke(value, uniquePropertySuffix);
				cacheProperties.Add(existsProperty);
				// Any matching unary expression becomes an ExistsExpression over the new property,
				// whatever aggregate type it held.
				expression = new ExistsExpression(existsProperty.Property);
			}

			return expression;
		}
	}
}

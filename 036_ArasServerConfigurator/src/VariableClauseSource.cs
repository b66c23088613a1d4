/*
 * Clause source encoding a variable's allowed values as one Equal term per enum value. The terms
 * are joined as ExactlyOne for Switch behavior and as a disjunction for Select and Modeling. A
 * null variable, a missing enum or an empty value list gives a null expression, and so no clauses.
 */
using System;
using System.Linq;
using System.ComponentModel;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal class VariableClauseSource : ExpressionClauseSource
	{
		#region Public Properties

		public Variable			Variable	{ get; }

		#endregion	// Public Properties
		
		#region Construction

		public VariableClauseSource( Variable variable, bool supportExtendedTermForms )
			: base( GetVariableExpressions( variable ), supportExtendedTermForms )
		{
			Variable = variable;
		}

		#endregion // Construction

		#region Private Methods

		private static ExpressionBase GetVariableExpressions( Variable variable )
		{
			if( variable?.Enum == null ||
				!variable.Enum.NamedConstantList.Any() )
			{
				return null;
			}

			// For example, a Switch variable v with values A, B and C becomes ExactlyOne(v = A, v
			// = B, v = C), while Select gives v = A or v = B or v = C.
			var variableExpression = new ExpressionLogical( ToExpressionType( variable.BehaviorType ) );
			var variableTermOperand = new TermOperandVariable( variable.Id );
			foreach( INamedConstant namedConstant in variable.Enum.NamedConstantList )
			{
				var namedConstantTermOperand = new TermOperandNamedConstant( namedConstant.Id );
				var expressionTerm = ExpressionTermFlyweightFactory.Instance
																	.GetExpressionTerm( TermOperator.Equal,
																						variableTermOperand,
																						namedConstantTermOperand );
				variableExpression.InnerExpressions.Add( expressionTerm );
			}

			return variableExpression;
		}

		private static ExpressionType ToExpressionType( BehaviorType behaviorType )
		{
			switch( behaviorType )
			{
				case BehaviorType.Switch:
					return ExpressionType.ExactlyOne;
				case BehaviorType.Select:
					return ExpressionType.Disjunction;
				case BehaviorType.Modeling:
					return ExpressionType.Disjunction;
				default:
					// Any other behavior value throws InvalidEnumArgumentException while the
					// source is being constructed.
					throw new InvalidEnumArgumentException( nameof( behaviorType ), (int)behaviorType, typeof( BehaviorType ) );
			}
		}

		#endregion // Private Methods
	}
}

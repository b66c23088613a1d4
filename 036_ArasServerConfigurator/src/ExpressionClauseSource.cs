/*
 * Clause source for an expression that, unless extended term forms are enabled, accepts only
 * literals that compare with Equal against a named constant. Any other literal throws
 * NotSupportedException.
 */
using System;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal class ExpressionClauseSource : ClauseSource
	{
		#region Protected Fields

		protected readonly bool				SupportExtendedTermForms;

		#endregion	// Protected Fields

		#region Construction

		public ExpressionClauseSource( ExpressionBase expression, bool supportExtendedTermForms )
			: base( expression )
		{
			SupportExtendedTermForms = supportExtendedTermForms;
		}

		#endregion // Construction

		#region Protected Methods

		protected override ClauseLiteral PreprocessSingleClause( ClauseLiteral clause )
		{
			if( !SupportExtendedTermForms )
			{
				// The checks run on each literal as its clause is produced, so the error surfaces
				// while GetClauses is enumerated, not in the constructor.
				if( clause.Literal.OperandRight.OperandType != TermOperandType.NamedConstant )
				{
					throw new NotSupportedException( "The right operand of the Expression cannot be differ from the " +
													"'Named Constant' type" );
				}

				if( clause.Literal.Operator != TermOperator.Equal )
				{
					throw new NotSupportedException( "Term operator cannot be differ from the 'EQ' one" );
				}
			}

			return clause;
		}

		#endregion // Protected Methods
	}
}

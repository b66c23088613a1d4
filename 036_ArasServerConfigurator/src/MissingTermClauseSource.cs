using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
    internal class MissingTermClauseSource : ExpressionClauseSource
	{
		/// <summary>
		/// A term for an option the scope lacks can never hold, so the source states its negation.
		/// </summary>
		internal MissingTermClauseSource( ExpressionTerm term, bool supportExtendedTermForms )
			: base( new ExpressionLogical( ExpressionType.Negation ) { InnerExpressions = { term } }, supportExtendedTermForms )
		{
			Term = term;
		}

		#region Internal Properties

		/// <summary>
		/// Term that refers to an option missing from the scope.
		/// </summary>
		internal ExpressionTerm Term
        {
			get;
		}

		#endregion	// Internal Properties
	}
}

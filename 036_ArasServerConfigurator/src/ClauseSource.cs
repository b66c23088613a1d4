/*
 * Base for objects that turn one expression into CNF clauses, each clause a list of literals.
 * GetClauses stores the sequence from GetClausesImplementation on first call and returns it
 * afterwards. The default implementation yields nothing for a null expression. Otherwise it runs
 * the converter chosen by ToCnfConverterFactory and passes each literal through
 * PreprocessSingleClause, which subclasses override to check or rewrite literals.
 */
using System.Collections.Generic;
using System.Linq;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal abstract class ClauseSource
	{
		#region Private Fields

		private IEnumerable<List<ClauseLiteral>>			_clauses;

		#endregion	// Private Fields

		#region Public Properties

		public ExpressionBase								Expression					{ get; }

		#endregion	// Public Properties
		
		#region Construction

		protected ClauseSource( ExpressionBase expression )
		{
			Expression = expression;
		}

		#endregion // Construction

		#region Public Methods

		public IEnumerable<List<ClauseLiteral>> GetClauses()
		{
			// Only the lazy iterator is stored, not its results, so every enumeration reruns the
			// CNF conversion and the preprocessing.
			return _clauses ?? ( _clauses = GetClausesImplementation() );
		}

		#endregion // Public Methods

		#region Protected Methods

		protected virtual IEnumerable<List<ClauseLiteral>> GetClausesImplementation()
		{
			if( Expression != null )
			{
				foreach( List<ClauseLiteral> clause in GetClausesOfExpression() )
				{
					yield return clause;
				}
			}
		}

		protected virtual ClauseLiteral PreprocessSingleClause( ClauseLiteral clause )
		{
			return clause;
		}

		#endregion // Protected Methods
		
		#region Private Methods

		private IEnumerable<List<ClauseLiteral>> GetClausesOfExpression()
		{
			ToCnfConverter toCnfConverter = ToCnfConverterFactory.GetConverter( Expression );
			foreach( List<ClauseLiteral> clause in toCnfConverter.GetClauses() )
			{
				yield return clause.Select( PreprocessSingleClause ).ToList();
			}
		}

		#endregion // Private Methods
	}
}

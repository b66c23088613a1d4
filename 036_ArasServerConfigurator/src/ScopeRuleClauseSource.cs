/*
 * Clause source whose expression is a rule's definition, with the rule kept on the source next to
 * the clauses it yields.
 */
using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal class ScopeRuleClauseSource : ExpressionClauseSource
	{
		#region Public Properties

		public Rule			Rule	{ get; }

		#endregion	// Public Properties
		
		#region Construction

		public ScopeRuleClauseSource( Rule rule, bool supportExtendedTermForms )
			: base( rule.Definition, supportExtendedTermForms )
		{
			Rule = rule;
		}

		#endregion // Construction
	}
}

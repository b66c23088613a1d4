using System;
using System.Collections.Generic;

namespace Aras.Server.Core.Configurator
{
	public interface ISolver
	{
		/// <summary>Every valid combination of terms, projected onto the selected variables (all when null).</summary>
		IEnumerable<IEnumerable<ExpressionTerm>> FindAllCombinations( IList<Variable> selectVariables );
	}

	public interface IScopeSolver : ISolver, IDisposable
	{
		ReadOnlyScope Scope { get; }

		/// <summary>An expression added to the scope's rules for every later search.</summary>
		ExpressionBase Condition { get; set; }

		/// <summary>As FindAllCombinations, with an extra condition for this search only.</summary>
		IEnumerable<IEnumerable<ExpressionTerm>> FindAllCombinations( IList<Variable> selectVariables, ExpressionBase additionalCondition );
	}
}

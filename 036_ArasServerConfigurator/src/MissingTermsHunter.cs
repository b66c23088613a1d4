/*
 * Finds terms of an expression that the scope cannot satisfy. A term whose right operand is not a
 * variable is missing when its boolean id from the shared context is absent from the ids built
 * from an Equal term for each enum value of each scope variable. A term with a variable on the
 * right is missing when its left variable is not a scope variable. Both id sets are built on first
 * use and kept, so later changes to the scope's variable list go unseen.
 * GetMissingTermsClauseSources wraps each missing term in a MissingTermClauseSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.Server.Core.Configurator;

namespace Aras.Server.Configurator
{
	internal class MissingTermsHunter
	{
		#region Private Fields
		
		private readonly SatBooleanVariableContext		_booleanVariableContext;
		private readonly bool							_supportExtendedTermForms;

		#endregion	// Private Fields
		
		#region Internal Properties

		internal Scope Scope { get; }
		internal HashSet<string> ScopeNamedConstantsBooleanIds
		{
			get
			{
				if( _scopeNamedConstantsBooleanIds != null )
				{
					return _scopeNamedConstantsBooleanIds;
				}

				// Uses the same context that converts the expression's terms, so equal terms map
				// to equal boolean ids.
				IEnumerable<string> namedConstantBooleanVariableIds = ConvertVariableNamedConstantList(_booleanVariableContext, Scope.VariableList );
				return _scopeNamedConstantsBooleanIds = new HashSet<string>( namedConstantBooleanVariableIds );
			}
		}

		internal HashSet<string> ScopeVariablesIds
		{
			get
			{
				if( _scopeVariablesIds != null )
				{
					return _scopeVariablesIds;
				}

				// Variables with a null or empty id are left out.
				return _scopeVariablesIds = new HashSet<string>( Scope.VariableList.Where( variable => !string.IsNullOrEmpty(variable.Id) )
																.Select( variable => variable.Id ) );	
			}
		}

		#endregion // Internal Properties

		#region Private Fields

		private HashSet<string> _scopeNamedConstantsBooleanIds;
		private HashSet<string> _scopeVariablesIds;

		#endregion // Private Fields

		#region Construction

		internal MissingTermsHunter( Scope scope, SatBooleanVariableContext booleanVariableContext, bool supportExtendedTermForms )
		{
			Scope = scope ?? throw new ArgumentNullException(nameof(scope));
			_booleanVariableContext = booleanVariableContext ?? throw new ArgumentNullException(nameof(booleanVariableContext));
			_supportExtendedTermForms = supportExtendedTermForms;
		}


		#endregion // Construction

		#region Internal Methods

		internal IEnumerable<ExpressionTerm> GetMissingTerms(ExpressionBase expression)
		{
			if (expression == null)
			{
				yield break;
			}

			// A single term is checked alone; any other expression is treated as an
			// ExpressionLogical and only its InnerTerms are examined.
			List<ExpressionTerm> terms = expression.ExpressionType == ExpressionType.Term ? new List<ExpressionTerm> { expression as ExpressionTerm } : (expression as ExpressionLogical).InnerTerms;
			foreach (ExpressionTerm term in terms)
			{
				bool variableMissingCondition;
				if (term.OperandRight.OperandType != TermOperandType.Variable)
				{
					string booleanstr = _booleanVariableContext.ConvertToBoolean(term);
					variableMissingCondition = !ScopeNamedConstantsBooleanIds.Contains(booleanstr);
				}
				else
				{
					// Only the left variable is looked up; the variable on the right side is not
					// checked.
					variableMissingCondition = !ScopeVariablesIds.Contains(term.OperandLeft.GetId());
				}

				if (variableMissingCondition)
				{
					yield return term;
				}
			}
		}

		internal IEnumerable<MissingTermClauseSource> GetMissingTermsClauseSources(ExpressionBase expression)
		{
			if (expression == null)
			{
				yield break;
			}

			var terms = GetMissingTerms(expression);
			foreach (ExpressionTerm term in terms)
			{
				yield return new MissingTermClauseSource(term, _supportExtendedTermForms);
			}
		}

		#endregion // Internal Methods
		private static IEnumerable<string> ConvertVariableNamedConstantList( SatBooleanVariableContext context, IList<Variable> variables )
		{
			foreach( Variable variable in variables )
			{
				if( variable.Enum != null )
				{
					// One Equal term per enum value comes from the flyweight factory, so a
					// variable with three values adds three ids. Variables without an enum add
					// none.
					var leftTermOperandVariable = new TermOperandVariable( variable.Id );
					foreach( INamedConstant namedConstant in variable.Enum.NamedConstantList )
					{
						var rightOperandConstant = new TermOperandNamedConstant( namedConstant.Id );
						var term = ExpressionTermFlyweightFactory
										.Instance.GetExpressionTerm( TermOperator.Equal, leftTermOperandVariable, rightOperandConstant );
						yield return context.ConvertToBoolean( term );
					}
				}
			}
		}
	}
}

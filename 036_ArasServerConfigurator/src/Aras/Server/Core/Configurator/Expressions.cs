using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.Configurator
{
	/// <summary>
	/// Kinds of expression node: a term, or a logical operator over inner expressions.
	/// ExactlyOne, AtMostOne and AtLeastOne are macro operators over terms.
	/// </summary>
	public enum ExpressionType
	{
		Term,
		Conjunction,
		Disjunction,
		Negation,
		Implication,
		ExactlyOne,
		AtMostOne,
		AtLeastOne,
	}

	/// <summary>Comparison of a term's left operand with its right operand; flags, so callers can test a set.</summary>
	[Flags]
	public enum TermOperator
	{
		Equal = 1,
		NotEqual = 2,
		GreaterOrEqual = 4,
		LessOrEqual = 8,
		IsNull = 16,
	}

	[Flags]
	public enum TermOperandType
	{
		Variable = 1,
		NamedConstant = 2,
		Constant = 4,
	}

	public enum DataType
	{
		Boolean,
		Integer,
		String,
		Date,
	}

	public abstract class ExpressionBase
	{
		protected ExpressionBase( ExpressionType expressionType )
		{
			ExpressionType = expressionType;
		}

		public ExpressionType ExpressionType { get; }

		/// <summary>The operands of a logical expression; always empty for a term.</summary>
		public List<ExpressionBase> InnerExpressions { get; } = new List<ExpressionBase>();
	}

	public class ExpressionLogical : ExpressionBase
	{
		public ExpressionLogical( ExpressionType expressionType ) : base( expressionType )
		{
			if( expressionType == ExpressionType.Term )
			{
				throw new ArgumentOutOfRangeException( nameof( expressionType ) );
			}
		}

		/// <summary>Every term under this expression at any depth, in order, repeats included.</summary>
		public List<ExpressionTerm> InnerTerms
		{
			get
			{
				var terms = new List<ExpressionTerm>();
				foreach( var inner in InnerExpressions )
				{
					if( inner is ExpressionTerm term )
					{
						terms.Add( term );
					}
					else if( inner is ExpressionLogical logical )
					{
						terms.AddRange( logical.InnerTerms );
					}
				}
				return terms;
			}
		}
	}

	/// <summary>A predicate such as "variable = named constant"; equal terms are equal by value.</summary>
	public class ExpressionTerm : ExpressionBase, IEquatable<ExpressionTerm>
	{
		public ExpressionTerm( TermOperator @operator, ITermOperand operandLeft, ITermOperand operandRight = null ) : base( ExpressionType.Term )
		{
			Operator = @operator;
			OperandLeft = operandLeft ?? throw new ArgumentNullException( nameof( operandLeft ) );
			OperandRight = operandRight;
		}

		public TermOperator Operator { get; }

		public ITermOperand OperandLeft { get; }

		public ITermOperand OperandRight { get; }

		public bool Equals( ExpressionTerm other )
		{
			return other != null && Operator == other.Operator && OperandLeft.Equals( other.OperandLeft ) && Equals( OperandRight, other.OperandRight );
		}

		public override bool Equals( object obj ) => Equals( obj as ExpressionTerm );

		public override int GetHashCode() => HashCode.Combine( Operator, OperandLeft, OperandRight );
	}

	public interface ITermOperand
	{
		TermOperandType OperandType { get; }

		/// <summary>The id of the variable or named constant; the value's text for a constant.</summary>
		string GetId();

		/// <summary>The constant's value; the id for a variable or named constant.</summary>
		object GetValue();
	}

	public abstract class TermOperandBase : ITermOperand
	{
		protected TermOperandBase( TermOperandType operandType, object value )
		{
			OperandType = operandType;
			Value = value ?? throw new ArgumentNullException( nameof( value ) );
		}

		private object Value { get; }

		public TermOperandType OperandType { get; }

		public virtual string GetId() => Convert.ToString( Value, System.Globalization.CultureInfo.InvariantCulture );

		public object GetValue() => Value;

		public override bool Equals( object obj ) => obj is TermOperandBase other && OperandType == other.OperandType && Value.Equals( other.Value );

		public override int GetHashCode() => HashCode.Combine( OperandType, Value );
	}

	public class TermOperandVariable : TermOperandBase
	{
		public TermOperandVariable( string variableId ) : base( TermOperandType.Variable, variableId )
		{
		}
	}

	public class TermOperandNamedConstant : TermOperandBase
	{
		public TermOperandNamedConstant( string namedConstantId ) : base( TermOperandType.NamedConstant, namedConstantId )
		{
		}
	}

	/// <summary>A literal value: int, string or DateTime (see ExpressionConverter.TypeTranslator).</summary>
	public class TermOperandConstant : TermOperandBase
	{
		public TermOperandConstant( object value ) : base( TermOperandType.Constant, value )
		{
		}
	}

	/// <summary>Hands out one shared instance per distinct term.</summary>
	public sealed class ExpressionTermFlyweightFactory
	{
		private readonly System.Collections.Concurrent.ConcurrentDictionary<ExpressionTerm, ExpressionTerm> _terms = new System.Collections.Concurrent.ConcurrentDictionary<ExpressionTerm, ExpressionTerm>();

		public static ExpressionTermFlyweightFactory Instance { get; } = new ExpressionTermFlyweightFactory();

		public ExpressionTerm GetExpressionTerm( TermOperator @operator, ITermOperand operandLeft, ITermOperand operandRight )
		{
			var term = new ExpressionTerm( @operator, operandLeft, operandRight );
			return _terms.GetOrAdd( term, term );
		}
	}
}

/*
 * Converts configurator expressions between XML and their object form, and renders them as
 * readable text. Reading and writing share the name tables below, so a node is read back as the
 * type it was written from. Operands are kept by id for variables and named constants, and by
 * value and type for constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Aras.Server.Core.Configurator
{
	/// <summary>
	/// Reads and writes expressions as XML: an "expression" element holding one node. A logical node
	/// is named by its operator (AND, OR, NOT, IMPLICATION, EXACTLY_ONE, AT_MOST_ONE, AT_LEAST_ONE) and
	/// holds its operands; a term is named by its operator (EQ, NE, GE, LE, ISNULL) and holds a
	/// "variable" element, then a "named-constant" or "constant" element (attribute "type": int,
	/// string or date). Variables and named constants carry an "id" attribute.
	/// </summary>
	public sealed class ExpressionConverter
	{
		/// <summary>
		/// FromXml matches these values against the upper-cased node name, so they must stay upper
		/// case and distinct from OperatorNames. Write looks up by key, so an ExpressionType
		/// missing here throws KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<ExpressionType, string> LogicalNames = new Dictionary<ExpressionType, string>
		{
			{ ExpressionType.Conjunction, "AND" },
			{ ExpressionType.Disjunction, "OR" },
			{ ExpressionType.Negation, "NOT" },
			{ ExpressionType.Implication, "IMPLICATION" },
			{ ExpressionType.ExactlyOne, "EXACTLY_ONE" },
			{ ExpressionType.AtMostOne, "AT_MOST_ONE" },
			{ ExpressionType.AtLeastOne, "AT_LEAST_ONE" },
		};

		/// <summary>
		/// Logical names are tried first in FromXml, so a term name equal to one of them would
		/// never be read as a term.
		/// </summary>
		private static readonly Dictionary<TermOperator, string> OperatorNames = new Dictionary<TermOperator, string>
		{
			{ TermOperator.Equal, "EQ" },
			{ TermOperator.NotEqual, "NE" },
			{ TermOperator.GreaterOrEqual, "GE" },
			{ TermOperator.LessOrEqual, "LE" },
			{ TermOperator.IsNull, "ISNULL" },
		};

		/// <summary>
		/// ReadOperand matches only "int" and "date" and reads any other type as a string.
		/// </summary>
		private static readonly Dictionary<DataType, string> ConstantTypeNames = new Dictionary<DataType, string>
		{
			{ DataType.Integer, "int" },
			{ DataType.String, "string" },
			{ DataType.Date, "date" },
		};

		/// <summary>The data type of each constant value type.</summary>
		public static IReadOnlyDictionary<Type, DataType> TypeTranslator { get; } = new Dictionary<Type, DataType>
		{
			{ typeof( int ), DataType.Integer },
			{ typeof( string ), DataType.String },
			{ typeof( DateTime ), DataType.Date },
		};

		/// <summary>
		/// Every table is static and read-only, so one shared instance serves all callers.
		/// </summary>
		public static ExpressionConverter Instance { get; } = new ExpressionConverter();

		/// <summary>
		/// Accepts the "expression" element or the expression node itself; no node is no expression
		/// (a method's missing condition).
		/// </summary>
		public ExpressionBase FromXml( XmlNode node )
		{
			if( node == null )
			{
				return null;
			}

			// The wrapper name is matched ignoring case. Only element children count, so
			// whitespace or comments beside the single node are allowed.
			if( string.Equals( node.Name, ConfiguratorSchema.Node.Expression, StringComparison.OrdinalIgnoreCase ) )
			{
				var inner = Elements( node ).ToList();
				if( inner.Count != 1 )
				{
					throw new FormatException( "'expression' must hold exactly one node" );
				}
				node = inner[0];
			}

			var name = node.Name.ToUpperInvariant();
			// FirstOrDefault over a dictionary yields a default pair with a null Value when
			// nothing matches, which is what the test checks.
			var logical = LogicalNames.FirstOrDefault( pair => pair.Value == name );
			if( logical.Value != null )
			{
				var expression = new ExpressionLogical( logical.Key );
				// Children are read recursively in document order, so operand order, which matters
				// for IMPLICATION, is kept.
				expression.InnerExpressions.AddRange( Elements( node ).Select( FromXml ) );
				return expression;
			}

			var termOperator = OperatorNames.FirstOrDefault( pair => pair.Value == name );
			if( termOperator.Value == null )
			{
				throw new FormatException( $"Unknown expression node '{node.Name}'" );
			}

			// For example, <EQ><variable id="v1"/><constant type="int">5</constant></EQ> has two
			// operands, passes the check, and becomes an Equal term of v1 and 5. ISNULL needs
			// exactly one operand.
			var operands = Elements( node ).Select( ReadOperand ).ToList();
			if( operands.Count != ( termOperator.Key == TermOperator.IsNull ? 1 : 2 ) )
			{
				throw new FormatException( $"Wrong number of operands in '{node.Name}'" );
			}

			return new ExpressionTerm( termOperator.Key, operands[0], operands.Count > 1 ? operands[1] : null );
		}

		/// <summary>The "expression" element, in a new document, holding the expression's node.</summary>
		public XmlElement ToXml( ExpressionBase expression )
		{
			// The element belongs to a new document on each call, so a caller must import it
			// before adding it to another document.
			var document = new XmlDocument();
			var root = document.CreateElement( ConfiguratorSchema.Node.Expression );
			document.AppendChild( root );
			// A null expression gives an empty "expression" element, which FromXml rejects with
			// FormatException because it needs exactly one child.
			if( expression != null )
			{
				root.AppendChild( Write( document, expression ) );
			}
			return root;
		}

		/// <summary>
		/// Only element children are returned; text, whitespace and comment nodes are skipped.
		/// </summary>
		private static IEnumerable<XmlElement> Elements( XmlNode node ) => node.ChildNodes.OfType<XmlElement>();

		private static XmlElement Write( XmlDocument document, ExpressionBase expression )
		{
			if( expression is ExpressionTerm term )
			{
				var termElement = document.CreateElement( OperatorNames[term.Operator] );
				termElement.AppendChild( WriteOperand( document, term.OperandLeft ) );
				// A missing right operand writes one child, the shape FromXml requires for ISNULL.
				if( term.OperandRight != null )
				{
					termElement.AppendChild( WriteOperand( document, term.OperandRight ) );
				}
				return termElement;
			}

			var element = document.CreateElement( LogicalNames[expression.ExpressionType] );
			foreach( var inner in expression.InnerExpressions )
			{
				element.AppendChild( Write( document, inner ) );
			}
			return element;
		}

		private static XmlElement WriteOperand( XmlDocument document, ITermOperand operand )
		{
			switch( operand.OperandType )
			{
				case TermOperandType.Variable:
				case TermOperandType.NamedConstant:
					var element = document.CreateElement( operand.OperandType == TermOperandType.Variable ? "variable" : "named-constant" );
					element.SetAttribute( "id", operand.GetId() );
					return element;
				default:
					var value = operand.GetValue();
					var constant = document.CreateElement( "constant" );
					// The value's runtime type maps through TypeTranslator and then
					// ConstantTypeNames, for example int to Integer to "int". Any other type is
					// missing from TypeTranslator and throws KeyNotFoundException.
					constant.SetAttribute( "type", ConstantTypeNames[TypeTranslator[value.GetType()]] );
					// The invariant culture keeps the text the same on every machine. The "s"
					// format writes to whole seconds with no zone, so fractions of a second and
					// DateTimeKind are lost.
					constant.InnerText = value is DateTime date ? date.ToString( "s", CultureInfo.InvariantCulture ) : Convert.ToString( value, CultureInfo.InvariantCulture );
					return constant;
			}
		}

		private static ITermOperand ReadOperand( XmlElement element )
		{
			// Operand names are compared with case, unlike expression node names.
			switch( element.Name )
			{
				case "variable":
					return new TermOperandVariable( element.GetAttribute( "id" ) );
				case "named-constant":
					return new TermOperandNamedConstant( element.GetAttribute( "id" ) );
				case "constant":
					// Any type other than "int" or "date", including a missing attribute, reads
					// the text as a string.
					switch( element.GetAttribute( "type" ) )
					{
						case "int":
							// int.Parse throws FormatException on non-numeric text and
							// OverflowException beyond the int range, for example on "3000000000".
							return new TermOperandConstant( int.Parse( element.InnerText, CultureInfo.InvariantCulture ) );
						case "date":
							return new TermOperandConstant( DateTime.Parse( element.InnerText, CultureInfo.InvariantCulture ) );
						default:
							return new TermOperandConstant( element.InnerText );
					}
				default:
					throw new FormatException( $"Unknown term operand '{element.Name}'" );
			}
		}
	}

	/// <summary>
	/// Writes an expression as text for people, with variable and named constant names from the
	/// scope, e.g. "(Color = Red AND NOT Size = L)".
	/// </summary>
	public class ExpressionToStringNotationConverter
	{
		private readonly Dictionary<string, Variable> _variables;

		public ExpressionToStringNotationConverter( IEnumerable<Variable> variables )
		{
			// A null list gives an empty map. Variables without an id are skipped, and among
			// variables sharing an id the first is kept.
			_variables = ( variables ?? Enumerable.Empty<Variable>() ).Where( variable => variable.Id != null )
				.GroupBy( variable => variable.Id ).ToDictionary( group => group.Key, group => group.First() );
		}

		public string ConvertExpressionToStringNotation( ExpressionBase expression )
		{
			switch( expression )
			{
				case null:
					return string.Empty;
				case ExpressionTerm term:
					return ConvertTerm( term );
			}

			var inner = expression.InnerExpressions.Select( ConvertExpressionToStringNotation );
			switch( expression.ExpressionType )
			{
				// Negation adds no parentheses of its own: over a term it gives "NOT Size = L",
				// and over a conjunction "NOT (A AND B)".
				case ExpressionType.Negation:
					return "NOT " + string.Join( " ", inner );
				case ExpressionType.Conjunction:
					return "(" + string.Join( " AND ", inner ) + ")";
				case ExpressionType.Disjunction:
					return "(" + string.Join( " OR ", inner ) + ")";
				case ExpressionType.Implication:
					return "(" + string.Join( " => ", inner ) + ")";
				// The remaining types print their enum name upper-cased, as a function. For
				// example, ExactlyOne over a and b gives "EXACTLYONE(a, b)", without the XML
				// name's underscore.
				default:
					return expression.ExpressionType.ToString().ToUpperInvariant() + "(" + string.Join( ", ", inner ) + ")";
			}
		}

		private string ConvertTerm( ExpressionTerm term )
		{
			// The left operand's id is looked up for a display name, and an unknown id is shown as
			// it is.
			_variables.TryGetValue( term.OperandLeft.GetId(), out var variable );
			var left = variable?.Name ?? term.OperandLeft.GetId();
			if( term.OperandRight == null )
			{
				// A term without a right operand prints its operator name, for example "Size
				// ISNULL".
				return left + " " + term.Operator.ToString().ToUpperInvariant();
			}

			var right = term.OperandRight.GetId();
			if( term.OperandRight.OperandType == TermOperandType.NamedConstant )
			{
				// The name is looked up among the left variable's enum constants. If the variable,
				// its enum or the constant is missing, the id is shown instead.
				right = variable?.Enum?.NamedConstantList.FirstOrDefault( constant => constant.Id == right )?.Name ?? right;
			}

			// EQ, NE and GE print "=", "!=" and ">=", and every other operator prints "<=".
			var symbol = term.Operator == TermOperator.Equal ? "=" : term.Operator == TermOperator.NotEqual ? "!=" : term.Operator == TermOperator.GreaterOrEqual ? ">=" : "<=";
			return left + " " + symbol + " " + right;
		}
	}

	/// <summary>Item type, property and node names of the configurator's requests and results.</summary>
	public static class ConfiguratorSchema
	{
		public static class ItemType
		{
			public const string Scope = "Scope";
			public const string Variable = "Variable";
			public const string NamedConstant = "NamedConstant";
			public const string Rule = "Rule";
		}

		public static class Properties
		{
			public const string Id = "id";
			public const string Name = "name";
			public const string TargetScope = "targetScope";
			public const string BuilderMethodId = "builder_method";
			public const string IntValue = "int_value";
			public const string StringValue = "string_value";
			public const string DateTimeValue = "datetime_value";
		}

		public static class Node
		{
			public const string Expression = "expression";
			public const string Condition = "condition";
		}

		/// <summary>
		/// OutputBuilderMethod has the same text as Properties.BuilderMethodId.
		/// </summary>
		public static class NodeName
		{
			public const string Definition = "definition";
			public const string OutputBuilderMethod = "builder_method";
			public const string CartesianProduct = "cartesianProduct";
			public const string CartesianSquare = "cartesianSquare";
		}

		public static class CartesianNodeName
		{
			public const string SetNode = "set";
		}
	}

	/// <summary>Element and attribute names of the configurator's results.</summary>
	public static class OutputResponseXmlNames
	{
		/// <summary>
		/// Expression and Variable match the names in expression XML. NamedConstant, however, is
		/// "namedConstant", not the "named-constant" element ExpressionConverter reads and writes.
		/// </summary>
		public const string Cortege = "cortege";
		public const string Expression = "expression";
		public const string Id = "id";
		public const string NamedConstant = "namedConstant";
		public const string Variable = "variable";
	}
}

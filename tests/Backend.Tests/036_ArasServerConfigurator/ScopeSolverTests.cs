/*
 * These tests cover a configurator solver running on a small two-variable scope. They check which
 * value combinations survive the scope's rule together with a condition, what empty macro
 * operators evaluate to, and that an expression comes back unchanged from XML. Each solver test
 * builds a fresh scope with NewScope and hands it and a condition to Solve. Solve creates and
 * disposes the solver and turns its combinations into sorted comma-joined strings of constant ids.
 * Those strings are what the assertions compare.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Configurator;
using Aras.Server.Core.Configurator;
using Xunit;

namespace Backend.Tests.Configurator
{
	public class ScopeSolverTests
	{
		/// <summary>
		/// BuildScope answers null for any item, and Solve passes the scope straight to
		/// CreateSolver rather than building it from an item.
		/// </summary>
		private sealed class NoResolver : Aras.Server.Configurator.Abstractions.Internal.IScopeResolverModule
		{
			public Scope BuildScope( Aras.IOM.Item item ) => null;
		}

		private static Variable NewVariable( string id, params string[] values )
		{
			// Each value becomes a named constant whose name and value are the same string, so
			// GetId on a term's right operand yields exactly the value text used in the expected
			// strings.
			var valueList = new Enum( DataType.String );
			foreach( var value in values )
			{
				valueList.AddNamedConstant( new NamedConstant<string>( value, value ) );
			}
			return new Variable( id, BehaviorType.Switch ) { Id = id, Enum = valueList };
		}

		private static ExpressionTerm Is( string variableId, string value ) =>
			new ExpressionTerm( TermOperator.Equal, new TermOperandVariable( variableId ), new TermOperandNamedConstant( value ) );

		// Color is Red or Blue, Size is S or L; the rule: Red needs L.
		private static Scope NewScope()
		{
			var scope = new Scope { Id = "s1", Name = "Car" };
			scope.VariableList.Add( NewVariable( "Color", "Red", "Blue" ) );
			scope.VariableList.Add( NewVariable( "Size", "S", "L" ) );
			// Worked through: with Color in {Red, Blue} and Size in {S, L}, "Red implies L" rules
			// out only Red with S, leaving Blue,L, Blue,S and L,Red.
			var implication = new ExpressionLogical( ExpressionType.Implication ) { InnerExpressions = { Is( "Color", "Red" ), Is( "Size", "L" ) } };
			scope.RuleList.Add( new Rule { Id = "r1", Name = "RedIsLarge", Definition = new ExpressionLogical( ExpressionType.Conjunction ) { InnerExpressions = { implication } } } );
			return scope;
		}

		private static List<string> Solve( Scope scope, ExpressionBase condition )
		{
			using( var solver = new ConfiguratorServicesInternal( new NoResolver() ).CreateSolver( scope ) )
			{
				// Ids within a combination are sorted before joining, so Red with L reads "L,Red".
				// The list is also sorted, so neither term order nor combination order affects the
				// assertions. ToList runs before the using block disposes the solver.
				return solver.FindAllCombinations( null, condition )
					.Select( combination => string.Join( ",", combination.Select( term => term.OperandRight.GetId() ).OrderBy( id => id ) ) )
					.OrderBy( text => text ).ToList();
			}
		}

		[Fact]
		public void ConditionNarrowsTheCombinations()
		{
			// Of the three combinations the rule allows, only Blue,S has Size S; Red,S is already
			// excluded by the rule.
			Assert.Equal( new[] { "Blue,S" }, Solve( NewScope(), Is( "Size", "S" ) ) );
		}

		[Fact]
		public void ConditionAgainstTheRulesHasNoCombination()
		{
			// Red forces L, so also asking for S contradicts the rule and leaves nothing.
			var condition = new ExpressionLogical( ExpressionType.Conjunction ) { InnerExpressions = { Is( "Color", "Red" ), Is( "Size", "S" ) } };
			Assert.Empty( Solve( NewScope(), condition ) );
		}

		[Fact]
		public void ConditionOnAValueTheScopeLacksHasNoCombination()
		{
			// Green is not among Color's constants, so no combination can satisfy the term.
			Assert.Empty( Solve( NewScope(), Is( "Color", "Green" ) ) );
		}

		// An AT_LEAST_ONE or EXACTLY_ONE with no term is FALSE and an AT_MOST_ONE with none TRUE, also
		// inside an AND or an OR.
		[Theory]
		[InlineData( ExpressionType.Conjunction, ExpressionType.AtLeastOne, "" )]
		[InlineData( ExpressionType.Conjunction, ExpressionType.ExactlyOne, "" )]
		[InlineData( ExpressionType.Disjunction, ExpressionType.AtMostOne, "Blue,L|Blue,S|L,Red" )]
		public void EmptyMacroOperatorInAConditionIsFalseOrTrue( ExpressionType outer, ExpressionType macro, string combinations )
		{
			// Under AND, a false empty macro makes the whole condition false, giving the empty
			// string. Under OR, a true empty AT_MOST_ONE makes it true, so all three allowed
			// combinations return despite the Size S term.
			var condition = new ExpressionLogical( outer ) { InnerExpressions = { Is( "Size", "S" ), new ExpressionLogical( macro ) } };
			Assert.Equal( combinations, string.Join( "|", Solve( NewScope(), condition ) ) );
		}

		[Fact]
		public void ExpressionXmlRoundTrips()
		{
			var expression = new ExpressionLogical( ExpressionType.Negation ) { InnerExpressions = { Is( "Color", "Red" ) } };
			var xml = ExpressionConverter.Instance.ToXml( expression ).OuterXml;
			var doc = new System.Xml.XmlDocument();
			doc.LoadXml( xml );
			var read = ExpressionConverter.Instance.FromXml( doc.DocumentElement );
			Assert.Equal( ExpressionType.Negation, read.ExpressionType );
			// The expected term is a new instance, so this holds only if term equality compares
			// contents rather than references.
			Assert.Equal( Is( "Color", "Red" ), read.InnerExpressions.Single() );
		}
	}
}

using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	/// <summary>
	/// Holds common parameters for code generation
	/// </summary>
	internal class MethodGeneratorContext
	{
		/// <summary>
		/// Gets the join statements required by functional policy query expression.
		/// Added by method code generator.
		/// </summary>
		public HashSet<string> JoinStatements { get; }

		/// <summary>
		/// Gets the Item Type Info to which policy applies.
		/// </summary>
		public ItemTypeInfo ItemTypeInfo { get; }

		/// <summary>
		/// Gets true if functional policy query expression contains NotExpression nodes
		/// </summary>
		public bool ContainsNotExpression { get; }

		/// <summary>
		/// Initializes a new instance of <see cref="MethodGeneratorContext"/> class.
		/// </summary>
		public MethodGeneratorContext(HashSet<string> joinStatements, ItemTypeInfo itemTypeInfo, bool containsNotExpression)
		{
			// The set is shared, not copied: generators add join statements to it and the caller
			// reads them back afterwards.
			JoinStatements = joinStatements;
			ItemTypeInfo = itemTypeInfo;
			ContainsNotExpression = containsNotExpression;
		}
	}
}

using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.IOM;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy
{
	/// <summary>
	/// Custom aggregate object, which represents the "exists" method of the stripped Linq queries. 
	/// </summary>
	internal class ExistsProperty : AggregateProperty
	{
		/// <summary>
		/// Creates an instance of the <see cref="ExistsProperty"/>.
		/// </summary>
		/// <param name="originalExistsRefIdPath">The instance of <see cref="QueryExpressionReferenceIdPathVisitor.CustomPropertyIdPath"/>, 
		/// which describes a relative query path to the object with the exists criteria.</param>
		/// <param name="queryItem">The instance of <see cref="QueryItem"/> which describes from what would be opened relations related to the exists property.</param>
		/// <param name="uniqueSuffix">Some unique suffix, which helps to create a clear Linq expression with the fake property name.</param>
		internal ExistsProperty(
			IList<string> originalExistsRefIdPath, 
			QueryItem queryItem, 
			string uniqueSuffix, 
			ServerCoreObjects serverCoreObjects, 
			Innovator innovator,
			VariableStorage variableStorage, 
			GetItemInternal getItemInternal, 
			IInnovatorVariables variables,
			ILoggerFactory loggerFactory) 
		: base(originalExistsRefIdPath, null, queryItem, uniqueSuffix, serverCoreObjects, innovator, variableStorage, getItemInternal, variables, loggerFactory)
		{
		}
	}
}

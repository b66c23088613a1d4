/*
 * Marks an aggregate property that counts; it forwards every argument to AggregateProperty except
 * the second base argument, which is always null.
 */
using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class CountProperty : AggregateProperty
	{
        internal CountProperty(IList<string> originalCountRefIdPath, QueryItem queryItem,
			string uniqueSuffix,
			ServerCoreObjects serverCoreObjects,
			Innovator innovator,
			VariableStorage variableStorage,
			GetItemInternal getItemInternal,
			IInnovatorVariables variables,
            ILoggerFactory loggerFactory)
            : base(originalCountRefIdPath, null, queryItem, uniqueSuffix, serverCoreObjects, innovator, variableStorage, getItemInternal, variables, loggerFactory)
		{ }
	}
}

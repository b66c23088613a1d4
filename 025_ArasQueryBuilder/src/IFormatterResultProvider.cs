/*
 * Exposes a formatter's finished output as a sequence of results.
 */
using System.Collections.Generic;

#nullable enable
namespace Aras.QueryBuilder
{
	internal interface IFormatterResultProvider<TResult>
	{
		IEnumerable<TResult> GetResult();
	}
}

/*
 * Four options naming which properties make up a flat XML key.
 */
#nullable enable
namespace Aras.QueryBuilder.Formatters
{
	internal enum FlatXmlKeyProperties
	{
		Id,
		IdAndQueryReferenceRefId,
		IdAndQueryReferencePath,
		IdAndQueryReferencePathResolved
	}
}

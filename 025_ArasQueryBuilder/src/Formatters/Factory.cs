/*
 * Chooses the formatter from the output-format JSON. Type "flat" gets a FlatXml over a new graph,
 * with an id creator whose mode comes from key_properties. Every other case gets StructuredXml.
 * Because the parser throws on any non-flat type in non-empty JSON, StructuredXml is returned only
 * for a null or empty format string.
 */
namespace Aras.QueryBuilder.Formatters;

internal static class Factory
{
	private const string IdName = "ID";
	private const string IdAndReferenceRefId = "ID,QB_QUERY_REFERENCE_REF_ID";
	private const string IdAndReferencePath = "ID,QB_QUERY_REFERENCE_PATH";

	internal static BaseFormatter CreateFormatter(string outputFormatInfoString, System.Xml.XmlElement resultElement, IGetItem getItem )
	{
		var outputFormatInfo = OutputFormatInfoParser.Parse(outputFormatInfoString);

		if (string.Equals(outputFormatInfo.Type, "flat", StringComparison.OrdinalIgnoreCase))
		{
			return CreateFlatXmlFormatter(resultElement, getItem, outputFormatInfo.KeyProperties);
		}

		// This is reached only for a null or empty format string, because the parser rejects every
		// other type.
		return new StructuredXml(resultElement, getItem);
	}

	private static FlatXml CreateFlatXmlFormatter(System.Xml.XmlElement resultElement, IGetItem getItem,
		string keyProperties)
	{
		var graph = new Aras.Server.DirectedGraph.Graph<int, FlatXmlItem, FlatXmlEdge>();
      
		FlatXmlKeyProperties flatXmlKeyProperty;

		// The value is upper-cased, so "id,qb_query_reference_path" matches, but a space after the
		// comma does not; a missing key_properties value is null and throws.
		switch (keyProperties?.ToUpperInvariant())
		{
			case IdName:
				flatXmlKeyProperty = FlatXmlKeyProperties.Id;
				break;
         
			case IdAndReferenceRefId:
				flatXmlKeyProperty = FlatXmlKeyProperties.IdAndQueryReferenceRefId;
				break;
         
			case IdAndReferencePath:
				flatXmlKeyProperty = FlatXmlKeyProperties.IdAndQueryReferencePath;
				break;
         
			default:
				throw new InvalidOperationException("key properties=" + keyProperties +
				                                    " is not supported. The only possible values (case insensitive) are 'ID', 'ID,QB_QUERY_REFERENCE_REF_ID', 'ID,QB_QUERY_REFERENCE_PATH'");
		}

		// This path never selects IdAndQueryReferencePathResolved, which needs the other
		// constructor.
		var idCreator = new FlatXmlIdCreator(flatXmlKeyProperty);

		return new FlatXml(resultElement, graph, idCreator, getItem);
	}
}

/*
 * Shapes the OData service document for System.Text.Json: the @odata.context URL plus a value list
 * whose entries carry a name, kind and url under those JSON names.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Aras.Server.ConfigurableWebServices
{
	class ODataServiceDocumentValueItem
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }
		[JsonPropertyName("kind")]
		public string Kind { get; set; }
		[JsonPropertyName("url")]
		public System.Uri Url { get; set; }		
	}

	class ServiceDocument
	{
		[JsonPropertyName("@odata.context")]
		public string Context { get; set; }
		[JsonPropertyName("value")]
		public IEnumerable<ODataServiceDocumentValueItem> ODataServiceDocumentValuesItems { get; set; }
	}
}

/*
 * Loads a web service's schema definition by asking for the cws_WebService item with that endpoint
 * name, together with its active cws_EndpointConfiguration of the given version, under the
 * Administrators identity. The schema_definition JSON of the related configuration is deserialized
 * without regard to case, then passed through ToOrdinalIgnoreCase and FillCollections. A fault or
 * a missing configuration raises SchemaDefinitionNotFoundException.
 */
using System.Security;
using System.Text.Json;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.ConfigurableWebServices.Exceptions;

namespace Aras.Server.ConfigurableWebServices
{
	internal class SchemaDefinitionLoader : ISchemaDefinitionLoader
	{
		/// <summary>
		/// Static, shared options let JSON property names bind to SchemaDefinition members whatever
		/// their case.
		/// </summary>
		private static readonly JsonSerializerOptions JsonSerializerOptions =
			new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

		private readonly IGetItem _getItem;
		private readonly ISecurityPermissions _securityPermissions;

		public SchemaDefinitionLoader(IGetItem getItem, ISecurityPermissions securityPermissions)
		{
			_getItem = getItem;
			_securityPermissions = securityPermissions;
		}

		public SchemaDefinition LoadSchemaDefinition(string webServiceName, int webServiceVersion)
		{
			var response = RequestSchema(webServiceName, webServiceVersion);

			// A fault is a missing service; a service without an active configuration of the
			// version (the request asks only for is_active 1) is found without the relationship.
			if (Soap.HasAnyFault(response) || Soap.GetResultNodeFromResponse(response).SelectSingleNode("./Item/Relationships/Item") == null)
			{
				throw new SchemaDefinitionNotFoundException("Schema Definition either not found or disabled.");
			}

			var resultNode = Soap.GetResultNodeFromResponse(response);
			// SelectSingleNode takes the first matching configuration if more than one comes back.
			var schemaJson = resultNode.SelectSingleNode("./Item/Relationships/Item/schema_definition").InnerText;

			return JsonSerializer.Deserialize<SchemaDefinition>(schemaJson, JsonSerializerOptions)
				.ToOrdinalIgnoreCase()
				.FillCollections();
		}

		private System.Xml.XmlDocument RequestSchema(string wsName, int wsVersion)
		{
			var responseDocument = BaseXml.CreateNewXMLDocument();
			var request = BaseXml.CreateNewXMLDocument();

			// The endpoint name goes through SecurityElement.Escape, so characters such as < and &
			// become XML entities inside the request; the version is an int and is inserted as is.
			request.LoadXml(
				$@"<Item type='cws_WebService' action='get'>
		<endpoint_name>{SecurityElement.Escape(wsName)}</endpoint_name>
		<Relationships>
			<Item type='cws_EndpointConfiguration' action='get' select='schema_definition'>
				<version>{wsVersion}</version>
				<is_active>1</is_active>
			</Item>
		</Relationships>
	</Item>");

			// The Administrators grant lasts only for this using block, so the caller's own
			// permissions do not limit the schema lookup.
			using (_securityPermissions.GrantIdentity(SysIdentities.Administrators))
			{
				_getItem.GetItem(request, responseDocument);
			}

			return responseDocument;
		}
	}
}

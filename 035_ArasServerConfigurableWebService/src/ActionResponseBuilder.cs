/*
 * Turns the AML reply of a server method called as an OData action into an OData response. The
 * shape comes from the action's declared return type in the schema, not from the reply.
 * BuildActionResponse resolves that type first. It sends primitives to a JSON value wrapper and
 * collections and single items to JSONBuilder. Empty results become 204 No Content.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.OData;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices
{
	internal class ActionResponseBuilder : IActionResponseBuilder
	{
		public IODataResponse BuildActionResponse(XmlDocument amlResponse, JSONBuilder jsonBuilder, ODataPath odataPath, SchemaDefinition schemaDefinition)
		{
			if (Soap.HasZeroFault(amlResponse))
			{
				// Something that has no output, make it \"NO CONTENT\"
				return new TextResponse(string.Empty, (int)HttpStatusCode.NoContent);
			}

			// First throws InvalidOperationException if the action, a bound item type or a bound
			// return type is missing from the schema.
			MethodTypeDefinition methodReturnTypeDefinition = GetMethodReturnTypeDefinition(schemaDefinition, odataPath, jsonBuilder.ODataRules);

			// The primitive test comes before IsCollection, so a declared collection of a
			// primitive type still takes the single-value primitive path.
			if (InnovatorPropertyTypesConverter.IsPrimitive(methodReturnTypeDefinition.Type))
			{
				return ProcessPrimitiveTypeResponse(amlResponse, jsonBuilder.ODataRules, methodReturnTypeDefinition);
			}
			else if (methodReturnTypeDefinition.IsCollection)
			{
				// Selects Item elements that are direct children of any Result element anywhere in
				// the reply.
				var itemNodes = amlResponse.SelectNodes("//Result/Item");
				return jsonBuilder.ProcessCollectionRequest(itemNodes, methodReturnTypeDefinition.Type);
			}
			else
			{
				// The Types indexer throws KeyNotFoundException if the declared return type is not
				// a schema key.
				var expectedReturnItemType = schemaDefinition.Types[methodReturnTypeDefinition.Type].ItemType;

				return ProcessItemResponse(amlResponse, jsonBuilder, expectedReturnItemType);
			}
		}

		private static IODataResponse ProcessPrimitiveTypeResponse(XmlDocument amlResponse, IODataRules odataRules,
			MethodTypeDefinition methodReturnTypeDefinition)
		{
			// Accepts Envelope and Body either in the SOAP 1.1 envelope namespace or with no
			// namespace, then reads their Result child.
			var returnValueNode = amlResponse.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");
			var returnValueAmlString = returnValueNode?.InnerXml;
			if (string.IsNullOrEmpty(returnValueAmlString))
			{
				return new TextResponse(string.Empty, (int)HttpStatusCode.NoContent);
			}
			else
			{
				// One leading and one trailing double quote are stripped, and the text is
				// re-encoded as a quoted JSON string. For example, Result text "abc" in quotes
				// gives the body {"@odata.context":"…","value":"abc"}. Because quotes are always
				// added, numbers are emitted as JSON strings too.
				var value = HttpUtility.JavaScriptStringEncode(Regex.Replace(returnValueAmlString, "^\"|\"$", string.Empty), true);
				var context = GenerateODataContext(odataRules, methodReturnTypeDefinition);
				return new JSONResponse($"{{{context},\"value\":{value}}}", (int)HttpStatusCode.OK);
			}
		}

		private static IODataResponse ProcessItemResponse(XmlDocument amlResponse, JSONBuilder jsonBuilder, string expectedReturnItemType)
		{
			// Takes the first Item element anywhere in the document; a reply with no Item gets No
			// Content.
			if ((amlResponse.SelectSingleNode($"//Item") is not XmlElement itemNode))
			{
				return new TextResponse(string.Empty, (int)HttpStatusCode.NoContent);
			}

			var realItemTypeName = itemNode.GetAttribute("type");
			// The comparison is ordinal and case-sensitive; a missing type attribute reads as an
			// empty string and so fails to match.
			if (!realItemTypeName.Equals(expectedReturnItemType))
			{
				var exceptionMessage = new InvalidOperationException($"Type mismatch: expected type '{expectedReturnItemType}' but received '{realItemTypeName}'");
				return new JSONResponse(exceptionMessage, (int)HttpStatusCode.InternalServerError, false);
			}

			var response = jsonBuilder.ProcessItemRequest(itemNode, realItemTypeName, false);

			// The item builder may report 201 Created; an action reply is given 200 OK instead.
			if (response.StatusCode == (int)HttpStatusCode.Created)
			{
				response.StatusCode = (int)HttpStatusCode.OK;
			}

			return response;
		}

		private static string GenerateODataContext(IODataRules odataRules, MethodTypeDefinition methodReturnTypeDefinition)
		{
			// For example, a return type mapped to Edm.String yields "@odata.context":"<service
			// root>$metadata#Edm.String".
			var edmPrimitiveType = InnovatorToEdmPropertyTypeMapper.Map(InnovatorPropertyTypesConverter.ConvertPrimitive(methodReturnTypeDefinition.Type));
			var primitiveTypeRef = EdmCoreModel.Instance.GetPrimitive(edmPrimitiveType, true);
			var fullTypeName = primitiveTypeRef.FullName();

			// Add context from schema and not from data
			return $"\"@odata.context\":\"{odataRules.ServiceRootUrl}$metadata#{fullTypeName}\"";
		}

		private static MethodTypeDefinition GetMethodReturnTypeDefinition(SchemaDefinition schemaDefinition, ODataPath odataPath, IODataRules odataRules)
		{
			var actionAlias = odataPath.GetActionNameOnly();
			var methodDefinition = schemaDefinition.Methods
				.First(method => method.Key.Equals(actionAlias, StringComparison.OrdinalIgnoreCase)).Value;

			// A bound action's return type depends on the type it is bound to. That type is taken
			// from the second-to-last resource segment, whose name is matched case-insensitively
			// against each type's ItemType. The BoundTo entry for that type key is then picked.
			if (methodDefinition.BoundTo?.Count > 0)
			{
				var boundItemSegment = odataRules.ResourceSegments.ElementAt(^2);

				// Find type that represents the item
				var boundItemType = schemaDefinition.Types.First(itemType => itemType.Value.ItemType.Equals(boundItemSegment.SegmentName, StringComparison.OrdinalIgnoreCase)).Key;

				// Get return type
				return methodDefinition.BoundTo.First(boundTo => boundTo.Type.Equals(boundItemType, StringComparison.OrdinalIgnoreCase)).Return;
			}

			return methodDefinition.Return;
		}
	}
}

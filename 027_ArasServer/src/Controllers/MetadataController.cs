/*
 * Serves metadata about item types, forms, lists, identities, configurable UI, classification
 * trees and related items as XML, under one route where the URL's action segment picks the method.
 * Most actions get a fresh request service from the builder, configure it with a SOAP action and
 * optional type, request and result hooks, and then fetch by id or name, run an AML string, or
 * aggregate over posted item type ids. The actions whose names end in Metadata return descriptors
 * from the items metadata service, keyed either by a type name or by a last-modified date from the
 * cache dates service. Several responses are wrapped together with OData metadata built from the
 * cache services and the current request URL.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Xml;

using Aras.Server.Core;
using Aras.Server.Filters;
using Aras.Server.Services.Metadata;
using Aras.Server.Client;
using Aras.Server.OData;
using Aras.Server.Models;

namespace Aras.Server.Controllers
{
	/// <summary>
	/// The action segment maps straight to method names. GetItemType, GetConfigurableUi and
	/// GetWindowsSectionControls each have a GET and a POST overload that share a name and are told
	/// apart by HTTP verb.
	/// </summary>
	[ApiController]
	[Route("/Metadata.asmx/{action}")]
	[ResponseCache(Duration = 31104000)]
	[AuthorizationFilter]
	[DatabaseResourceFilter]
	[AuthenticationFilter]
	[InnovatorXmlExceptionHandlingFilter(NoStore = true)]
	internal class MetadataController : ControllerBase
	{
		/// <summary>
		/// The item type, property, relationship type and xProperties caches are used only to build
		/// OData metadata in GetODataMetadata. _cacheXProperties feeds GetAllXClassificationTrees.
		/// </summary>
		private readonly ICacheXProperties _cacheXProperties;
		private readonly ICacheItemType _cacheItemType;
		private readonly ICacheProperties _cacheProperties;
		private readonly ICacheRelationshipType _cacheRelationshipType;
		private readonly IXProperties _xProperties;
		private readonly IDatabase _database;
		private readonly IClientMethodsService _clientMethodsService;
		private readonly IItemsMetadataService _itemsMetadataService;
		private readonly IItemTypeRequestServiceBuilder _itemTypeRequestServiceBuilder;
		private readonly ICuiCommandsRequestService _cuiCommandsRequestService;
		private readonly IXTreeSerializer _xTreeSerializer;
		private readonly ICacheDates _cacheDates;

		/// <summary>
		/// Marker attribute that the item type service may set on a result Item. A value of "1"
		/// turns off caching for that response, and the attribute is removed before the document is
		/// returned.
		/// </summary>
		private const string HackForDifferentIdentitiesAttribute = "hack_for_different_identities_in_session_and_db";

		public MetadataController(
			IClientMethodsService clientMethodsService,
			IItemsMetadataService itemsMetadataService,
			IItemTypeRequestServiceBuilder itemTypeRequestServiceBuilder,
			ICuiCommandsRequestService cuiCommandsRequestService,
			ICacheXProperties cacheXProperties,
			ICacheItemType cacheItemType,
			ICacheProperties cacheProperties,
			ICacheRelationshipType cacheRelationshipType,
			IXProperties xProperties,
			IDatabase database,
			IXTreeSerializer xTreeSerializer,
			ICacheDates cacheDates
		)
		{
			_clientMethodsService = clientMethodsService;
			_itemsMetadataService = itemsMetadataService;
            _itemTypeRequestServiceBuilder = itemTypeRequestServiceBuilder;
			_cuiCommandsRequestService = cuiCommandsRequestService;
			_cacheXProperties = cacheXProperties;
			_cacheItemType = cacheItemType;
			_cacheProperties = cacheProperties;
			_cacheRelationshipType = cacheRelationshipType;
			_xProperties = xProperties;
			_database = database;
			_xTreeSerializer = xTreeSerializer;
			_cacheDates = cacheDates;
		}

		[HttpPost]
		public GetItemTypeMetadataResponse GetItemType([FromBody] string[] itemTypeIds)
		{
			// Aggregates over all posted ids. Query parameters are passed as null for this action.
			XmlDocument container = _itemTypeRequestServiceBuilder.CreateNew().Build()
				.ProcessAggregatedRequest(itemTypeIds, null);

			// Must run before the response object is built, so the marker attribute is already
			// gone from the document that gets serialized.
			CheckIdentitiesForItemTypeQueryResponseCaching(container);

			return new GetItemTypeMetadataResponse(container, GetODataMetadata(), new Uri(HttpContext.Request.GetEncodedUrl()))
			{
				RequestMethod = HttpRequestMethod.Post
			};
		}

		[HttpGet]
		public GetItemTypeMetadataResponse GetItemType(string id, string name)
		{
			// id takes precedence. The lookup is by name only when id is null, empty or
			// whitespace.
			var responseBody = string.IsNullOrWhiteSpace(id)
				? _itemTypeRequestServiceBuilder.CreateNew().Build().GetItemByName(name)
				: _itemTypeRequestServiceBuilder.CreateNew().Build().GetItemById(id);

			CheckIdentitiesForItemTypeQueryResponseCaching(responseBody);

			return new GetItemTypeMetadataResponse(responseBody, GetODataMetadata(), new Uri(HttpContext.Request.GetEncodedUrl()))
			{
				RequestMethod = HttpRequestMethod.Get,
				ItemTypeId = id
			};
		}

		private void CheckIdentitiesForItemTypeQueryResponseCaching(XmlDocument response)
		{
			// Only the first Item under the result node is inspected. In an aggregated result, a
			// marker on a later item has no effect.
			var itemNode = (XmlElement)response.SelectSingleNode(IOM.Item.XPathResult + "/Item");
			if (itemNode != null
				&& itemNode.GetAttribute(HackForDifferentIdentitiesAttribute) == "1")
			{
				// Replaces the Cache-Control header that the class-wide ResponseCache setting
				// produced, giving a max-age of zero for this response only.
				HttpContext.Response.GetTypedHeaders().CacheControl =
					new Microsoft.Net.Http.Headers.CacheControlHeaderValue
					{
						MaxAge = TimeSpan.FromSeconds(0),
					};

				itemNode.RemoveAttribute(HackForDifferentIdentitiesAttribute);
			}
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetRelationshipType(string id, string name)
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			// Unlike GetItemType, name wins here. Example: name "" and id "A1" call
			// GetRelationshipTypeAml("A1", "id"). Any non-empty name, including whitespace,
			// selects the "name" criterion.
			return soapService.GetItemTypeByXmlRequest(() =>
					"<AML>" + GetItemInternal.GetRelationshipTypeAml(string.IsNullOrEmpty(name) ? id : name, string.IsNullOrEmpty(name) ? "id" : "name") + "</AML>");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetForm(string id, string name)
		{

			// Requests the Form type through the getformfordisplay action. As in GetItemType, a
			// non-blank id wins over name.
			var responseBody = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("getformfordisplay").SetType("Form").Build();

			if (!string.IsNullOrWhiteSpace(id))
			{
				return responseBody.GetItemById(id);
			}
			else
			{
				return responseBody.GetItemByName(name);
			}
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetClientMethod(string id)
		{
			return _clientMethodsService.GetClientMethod(id);
		}

		[HttpGet]
		public GetListMetadataResponse GetList(string id, string valType)
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			// The list AML is built inside the delegate the service invokes. The raw id and
			// valType are also copied onto the response.
			return new GetListMetadataResponse(soapService.GetItemTypeByXmlRequest(() => BuildListRequest(id, valType)), GetODataMetadata(), new Uri(HttpContext.Request.GetEncodedUrl()))
			{
				ListIds = id,
				ValueType = valType,
			};
		}

		/// <summary>
		/// Builds one AML get for the List items given by id, with either their Value or their
		/// Filter Value relationships.
		/// </summary>
		private static string BuildListRequest(string id, string valType)
		{
			// id is XML-escaped because it sits inside a single-quoted attribute.
			var builder = new StringBuilder()
				.Append($"<AML><Item type='List' idlist='{SecurityElement.Escape(id)}' action='get' select='name'><Relationships>");
			// The comparison ignores case, so "value" or "VALUE" select Value rows. Any other
			// valType, including null, selects Filter Value rows, which add the filter column.
			if (string.Equals(valType, "value", StringComparison.OrdinalIgnoreCase))
			{
				builder.Append("<Item type='Value' action='get' select='value,label,sort_order,inactive' />");
			}
			else
			{
				builder.Append("<Item type='Filter Value' action='get' select='value,label,sort_order,filter,inactive' />");
			}

			builder.Append("</Relationships></Item></AML>");

			return builder.ToString();
		}

		[HttpGet]
		public MetadataResponse GetItemTypesMetadata()
		{
			return new MetadataResponse
			{
				Response = _itemsMetadataService.GetItemsTypeMetadata("ItemType")
			};
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetIdentity(string id)
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();
			// The escaped id is placed as element text, so the get matches on the id property.
			return soapService.GetItemTypeByXmlRequest(()
				=> $"<AML><Item type='Identity' action='get'><id>{SecurityElement.Escape(id)}</id></Item></AML>");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetFormsMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("Form");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetClientMethodsMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("Method");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetSearchModes()
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			// Has no criteria, so every SearchMode item is requested.
			return soapService.GetItemTypeByXmlRequest(()
				=> $"<AML><Item type='SearchMode' action='get'></Item></AML>");
		}

		[HttpGet]
		public MetadataResponse GetListsMetadata()
		{
			return new MetadataResponse
			{
				Response = _itemsMetadataService.GetItemsTypeMetadata("List")
			};
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetRelationshipTypesMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("RelationshipType");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetIdentitiesMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("Identity");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetLastModifiedSearchModeDate()
		{
			// Date-keyed descriptor: built from the last time search modes changed rather than
			// from a type name.
			return _itemsMetadataService.GetItemsDateMetadata(_cacheDates.GetLastModifiedSearchModeDate());
		}

		[HttpPost]
		public ConfigurableUiMetadataResponse GetConfigurableUi(
			[FromQuery] MetadataRequestQueryParams requestQueryParams,
			[FromBody] string[] itemTypeIds
		)
		{
			// The POST variant hands the builder a request-building hook for the
			// GetCommandBarItems action and a result wrapper named CommandBarItems, then
			// aggregates over the posted ids. AggregateResponse tells the response object that the
			// document holds aggregated results.
			var itemRequestService = _itemTypeRequestServiceBuilder.CreateNew()
				.SetSoapAction("applyaml")
				.SetPostRequestBuilder(
					ItemTypeAggregationHelper.BuildOneItemActionRequestDomFunction("GetCommandBarItems")
				)
				.SetPostProcessItemResultWrapper(
					ItemTypeAggregationHelper.BuildWrapResponseByItemTypeFunction("CommandBarItems")
				)
				.Build();

			return new ConfigurableUiMetadataResponse
			{
				AggregateResponse = true,
				Response = itemRequestService.ProcessAggregatedRequest(itemTypeIds, requestQueryParams)
			};
		}

		[HttpGet]
		public ConfigurableUiMetadataResponse GetConfigurableUi([FromQuery] MetadataRequestQueryParams requestQueryParams)
		{
			// The GET variant calls the same request-building function directly, with the query
			// parameters and a null second argument, runs it as one request, and marks the
			// response as not aggregated.
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			return new ConfigurableUiMetadataResponse
			{
				AggregateResponse = false,
				Response = soapService.GetItemTypeByXmlRequest(()
					=> ItemTypeAggregationHelper.BuildOneItemActionRequestDomFunction("GetCommandBarItems").Invoke(requestQueryParams, null))
			};
		}

		[HttpGet]
		public MetadataResponse GetConfigurableUiMetadata()
		{
			return new MetadataResponse
			{
				Response = _itemsMetadataService.GetItemsTypeMetadata("ConfigurableUI")
			};
		}

		[HttpPost]
		public ConfigurableUiMetadataResponse GetWindowsSectionControls(
			[FromQuery] MetadataRequestQueryParams requestQueryParams,
			[FromBody] string[] itemTypeIds
		)
		{
			// Same shape as the POST GetConfigurableUi, with the cui_GetWindowsSectionControls
			// action and the CuiControls wrapper.
			var itemRequestService = _itemTypeRequestServiceBuilder.CreateNew()
				.SetSoapAction("applyaml")
				.SetPostRequestBuilder(
					ItemTypeAggregationHelper.BuildOneItemActionRequestDomFunction("cui_GetWindowsSectionControls")
				)
				.SetPostProcessItemResultWrapper(
					ItemTypeAggregationHelper.BuildWrapResponseByItemTypeFunction("CuiControls")
				)
				.Build();

			return new ConfigurableUiMetadataResponse
			{
				AggregateResponse = true,
				Response = itemRequestService.ProcessAggregatedRequest(itemTypeIds, requestQueryParams)
			};
		}

		[HttpGet]
		public ConfigurableUiMetadataResponse GetWindowsSectionControls([FromQuery] MetadataRequestQueryParams requestQueryParams)
		{
			// Single, non-aggregated counterpart of the POST overload, built from the query
			// parameters alone.
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			return new ConfigurableUiMetadataResponse
			{
				AggregateResponse = false,
				Response = soapService.GetItemTypeByXmlRequest(()
					=> ItemTypeAggregationHelper.BuildOneItemActionRequestDomFunction("cui_GetWindowsSectionControls").Invoke(requestQueryParams, null)
				)
			};
		}

		[HttpGet]
		public MetadataResponse GetWindowsSectionControlsMetadata()
		{
			return new MetadataResponse
			{
				Response = _itemsMetadataService.GetItemsTypeMetadata("ConfigurableUIControls")
			};
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetPresentationConfiguration(string id)
		{
			// The AML is built before the call, with the id escaped, and it includes the
			// configuration's PresentationCommandBarSection relationships. The delegate only
			// returns this string.
			string amlToExecute = $@"<AML>
					<Item type='PresentationConfiguration' action='get' id='{SecurityElement.Escape(id)}'>
						<Relationships>
							<Item type='PresentationCommandBarSection' action='get'/>
						</Relationships>
					</Item>
				</AML>";
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();
			return soapService.GetItemTypeByXmlRequest(()
				=> amlToExecute);
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetPresentationConfigurationMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("PresentationConfiguration");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetCommandBarSection(string id)
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			return soapService.GetItemTypeByXmlRequest(()
				=> $"<AML><Item type='CommandBarSection' action='get' id='{SecurityElement.Escape(id)}'/></AML>");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetCommandBarSectionMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("CommandBarSection");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetContentTypeByDocumentItemType(string id, string name)
		{
			// Uses applysql with an action processor that receives the database and the id. The id
			// is passed to the processor even when the lookup below goes by name.
			var responseBody = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applysql")
				.SetType("ContentTypeByDocumentItemType")
				.SetActionProcessor(ContentTypeByDocumentItemTypeRequestHelper.ContentTypeByDocumentItemTypeRequestProcessor(_database.InnDatabase, id))
				.Build();

			// Here name takes precedence over id, the reverse of GetItemType and GetForm.
			if (!string.IsNullOrWhiteSpace(name))
			{
				return responseBody.GetItemByName(name);
			}

			return responseBody.GetItemById(id);
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetContentTypeByDocumentItemTypeMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("ContentTypeByDocumentItemType");
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetAllClientMethods()
		{
			return _clientMethodsService.GetClientMethods();
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetAllClientMethodsMetadata()
		{
			return _itemsMetadataService.GetItemsDateMetadata(_cacheDates.GetLastModifiedClientMethodsDate());
		}

		[HttpGet]
		public GetAllXClassificationTreesMetadataResponse GetAllXClassificationTrees()
		{
			// Trees are written into the element returned by MakeBordersImplementation, but the
			// whole document is what gets passed to the response. With no trees, the document
			// holds only that wrapper.
			XmlDocument xmlDocument = BaseXml.CreateNewXMLDocument();
			var result = Soap.MakeBordersImplementation(xmlDocument);

			ICollection<XClassificationTreeInfo> trees = _cacheXProperties.GetXClassificationTrees();
			foreach (var treeInfo in trees)
			{
				_xTreeSerializer.Serialize(treeInfo, result);
			}

			return new GetAllXClassificationTreesMetadataResponse(xmlDocument, GetODataMetadata(),
				new Uri(HttpContext.Request.GetEncodedUrl()));
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetAllXClassificationTreesMetadata()
		{
			return _itemsMetadataService.GetItemsDateMetadata(_cacheDates.GetLastModifiedXClassificationTreeDate());
		}

		[HttpGet]
		public GetLifeCycleStatesMetadataResponse GetLifeCycleStates()
		{
			var soapService = _itemTypeRequestServiceBuilder.CreateNew().SetSoapAction("applyaml").Build();

			// Fetches every Life Cycle Map with its start_state, and for each map its states with
			// name and label.
			var resultOfGetLifeCycleStates = soapService.GetItemTypeByXmlRequest(()
				=> "<AML><Item type='Life Cycle Map' action='get' select='start_state'><Relationships><Item type='Life Cycle State' action='get' select='name,label' /></Relationships></Item></AML>");

			return new GetLifeCycleStatesMetadataResponse(resultOfGetLifeCycleStates, GetODataMetadata(),
				new Uri(HttpContext.Request.GetEncodedUrl()));
		}

		[HttpGet]
		[Produces("text/xml")]
		public XmlDocument GetLifeCycleStatesMetadata()
		{
			return _itemsMetadataService.GetItemsTypeMetadata("LifeCycleState");
		}

		[HttpGet]
		public GetCuiCommandsMetadataResponse GetCuiCommands()
		{
			return new GetCuiCommandsMetadataResponse(_cuiCommandsRequestService.GetCuiCommands(), GetODataMetadata(),
				new Uri(HttpContext.Request.GetEncodedUrl()));
		}

		[HttpGet]
		public MetadataResponse GetCuiCommandsMetadata()
		{
			return new MetadataResponse
			{
				Response = _itemsMetadataService.GetItemsTypeMetadata("ConfigurableUICommands")
			};
		}

		/// <summary>
		/// Builds a new OData metadata object on each call from the four injected caches. Nothing
		/// is kept between requests.
		/// </summary>
		private IODataMetadata GetODataMetadata()
		{
			return new ODataInnovatorMetadata(_cacheItemType, _cacheProperties, _cacheRelationshipType, _xProperties);
		}
	}
}

/*
 * Checks and normalizes the implementation query carried on an incoming derived relationship
 * request, editing that request in place. Main parses the query AML into a query definition and
 * first rejects reuse or federated item types. It then settles the departure and destination item
 * type ids, taking each from the request, then from the stored item, then from the query itself,
 * and passes them to the validator. Last, it strips system content, pretty-prints the XML, checks
 * data types on that cleaned text, and writes it back as the request's implementation_query.
 */
using Aras.DerivedRelationships.Helpers;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using System;
using System.Linq;
using System.Xml;

namespace Aras.DerivedRelationships
{
	internal class ValidateDerivedRelationship : IInternalMethod
	{
		private readonly QueryDefinitionParser _queryDefinitionParser;
		private readonly IImplementationQueryValidator _implementationQueryValidator;
		private readonly IErrorLookup _errorLookup;
		private readonly ISystemPropertiesService _systemPropertiesService;
		private readonly Innovator _innovator;

		/// <summary>
		/// Builds the default collaborators: a parser over a property-info provider, a validator
		/// backed by a non-persisting SQL generator, and the query definition system properties
		/// service.
		/// </summary>
		public ValidateDerivedRelationship(
			IServerConnection serverConnection,
			ICacheProperties cacheProperties,
			IGuidModule guid,
			IErrorLookup errorLookup,
			IXProperties xProperties,
			ICacheItemType cacheItemType,
			ICachePermissions cachePermissions
		) : this(
			serverConnection,
						new QueryDefinitionParser(
							new PropertyInfoPropertiesProvider(cacheProperties, guid, errorLookup, xProperties)
						),
			new ImplementationQueryValidator(errorLookup, new NonPersistingDerivedRelationshipSqlGenerator(cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup), cacheItemType),
			errorLookup,
			new QueryDefinitionSystemPropertiesService()
		)
		{
		}

		/// <summary>
		/// Takes the collaborators ready-made. Only the Innovator is created here, bound to the
		/// given connection.
		/// </summary>
		public ValidateDerivedRelationship(
			IServerConnection serverConnection,
			QueryDefinitionParser queryDefinitionParser,
			IImplementationQueryValidator implementationQueryValidator,
			IErrorLookup errorLookup,
			ISystemPropertiesService systemPropertiesService
		)
		{
			_queryDefinitionParser = queryDefinitionParser;
			_implementationQueryValidator = implementationQueryValidator;
			_errorLookup = errorLookup;
			_systemPropertiesService = systemPropertiesService;
			_innovator = new Innovator(serverConnection);
		}

		public void Main(
			XmlDocument inDom,
			XmlDocument outDom,
			object eventData
		)
		{
			var itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			// The XPath begins with //, so it returns the first implementation_query anywhere in
			// the request document, not only one under itemNode.
			XmlNode implementationQueryNode = itemNode.SelectSingleNode("//implementation_query");
			// When the element is missing or its text is empty, the method returns with nothing
			// checked or changed.
			bool implementationQueryEmpty = string.IsNullOrEmpty(implementationQueryNode?.InnerText);
			if (implementationQueryEmpty)
			{
				return;
			}

			Item implementationQueryItem = _innovator.newItem();
			// The element's text is itself AML, so it is loaded into a separate item before
			// parsing.
			implementationQueryItem.loadAML(implementationQueryNode.InnerText);
			var implementationQuery = _queryDefinitionParser.Parse(implementationQueryItem);

			//has its own exception types that must be ruled out first, so we don't have to throw general
			//Unable to parse implementation query to QueryDefinition exceptions
			_implementationQueryValidator.ThrowExceptionIfContainsReuseOrFederatedItemType(implementationQuery.QueryItem);

			var derivedRelationshipItem = _innovator.newItem();
			// The item wraps the request's own DOM and node, so the setProperty calls below change
			// the incoming request itself.
			derivedRelationshipItem.dom = inDom;
			derivedRelationshipItem.node = itemNode;
			var (departureItemTypeId, destinationItemTypeId) = FetchDepartureAndDestinationItemTypeIds(derivedRelationshipItem);
			// An id still empty after checking the request and storage is derived from the parsed
			// query. It is also written back onto the request so the saved item carries it.
			if (string.IsNullOrEmpty(departureItemTypeId))
			{
				departureItemTypeId = GetDepartureItemTypeId(implementationQuery);
				derivedRelationshipItem.setProperty("departure_itemtype_id", departureItemTypeId);
			}
			if (string.IsNullOrEmpty(destinationItemTypeId))
			{
				destinationItemTypeId = GetDestinationItemTypeId(implementationQuery);
				derivedRelationshipItem.setProperty("destination_itemtype_id", destinationItemTypeId);
			}
			//itemtypes will be checked skipping the relationshiptype first, for error message consistency:  "<relationship_type A> is not of IsDerived() itemtype" will have priority over sign/value
			_implementationQueryValidator.ThrowExceptionWhenDepartureAndDestinationAreInvalid(
				implementationQuery,
				departureItemTypeId,
				destinationItemTypeId
			);

			// Cleanup runs before serialization, so the data type check and the stored property
			// both work on the same cleaned XML string.
			_systemPropertiesService.CleanupImplementationQuery(implementationQueryItem);
			_systemPropertiesService.CleanupSystemProperties(implementationQueryItem);
			string cleanImplementationQueryXml = _systemPropertiesService.GetPrettyXmlString(implementationQueryItem.node.OuterXml);

			_implementationQueryValidator.ThrowExceptionWhenDataTypesAreInvalid(derivedRelationshipItem.getID(), cleanImplementationQueryXml);

			derivedRelationshipItem.setProperty("implementation_query", cleanImplementationQueryXml);
		}

		/// <summary>
		/// Fetches Departure and Destination ItemTypes. If they are not set in the relationship then they will be fetched from the DB
		/// </summary>
		/// <param name="derivedRelationshipItem"> Item for dr_DerivedRelationshipType</param>
		/// <returns>Tuple item1 = departure_itemtype_id, item2 = destination_itemtype_id</returns>
		private static (string, string) FetchDepartureAndDestinationItemTypeIds(Item derivedRelationshipItem)
		{
			var departureItemTypeId = derivedRelationshipItem.getProperty("departure_itemtype_id");
			var destinationItemTypeId = derivedRelationshipItem.getProperty("destination_itemtype_id");
			bool departureEmpty = string.IsNullOrEmpty(departureItemTypeId);
			bool destinationEmpty = string.IsNullOrEmpty(destinationItemTypeId);
			// Storage is queried only when at least one id is missing from the request.
			if (departureEmpty || destinationEmpty)
			{
				var queryItem = derivedRelationshipItem.getInnovator().newItem();
				// The get is built from a copy of the request node's AML and selects just the two
				// ids.
				queryItem.loadAML(derivedRelationshipItem.node.OuterXml);
				queryItem.setAction("get");
				queryItem.setAttribute("select", "departure_itemtype_id, destination_itemtype_id");
				var storedRelationshipItem = queryItem.apply();
				// If the get returns an error, the missing ids stay empty and Main falls back to
				// the query.
				if (!storedRelationshipItem.isError())
				{
					// A value already present on the request is kept rather than replaced by the
					// stored one.
					if (departureEmpty)
					{
						departureItemTypeId = storedRelationshipItem.getProperty("departure_itemtype_id");
					}
					if (destinationEmpty)
					{
						destinationItemTypeId = storedRelationshipItem.getProperty("destination_itemtype_id");
					}
				}
			}
			return (departureItemTypeId, destinationItemTypeId);
		}

		private static string GetDepartureItemTypeId(QueryDefinition implementationQuery)
		{
			return implementationQuery.QueryItem.ItemTypeId;
		}

		private static string GetDestinationItemTypeId(QueryDefinition implementationQuery)
		{
			var destinationQueryItem = implementationQuery.QueryItem;
			// At each level the loop follows only the first outgoing reference. Example: root A's
			// first reference leads to B, B's first leads to C, and C has none, so the result is
			// C's ItemTypeId.
			while (destinationQueryItem.OutgoingReferences.Any())
			{
				destinationQueryItem = destinationQueryItem.OutgoingReferences.First().ChildQueryItem;
			}
			return destinationQueryItem.ItemTypeId;
		}
	}
}

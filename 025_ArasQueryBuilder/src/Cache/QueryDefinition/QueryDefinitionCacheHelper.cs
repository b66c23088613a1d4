/*
 * Loads a query definition and its query item, reference and parameter rows from the server, and
 * parses them into a QueryDefinition. It then marks the root query item, and every item reached
 * through its references, as filtering, and keeps the result in the server cache under a key built
 * from the id. GetQueryDefinition hands callers the result of Clone rather than the cached
 * instance. The CacheDependency attribute ties these entries to the six qry_ item types that
 * GetItemTypeDependencies lists. Each QueryDefinitionInfo also reports the ids read from its
 * definition response.
 */
using Aras.IOM;
using Aras.IOME;
using Aras.QueryBuilder.DataModel;
using Aras.QueryBuilder.GetItemProxy;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections;
using System.Xml;

#nullable enable
namespace Aras.QueryBuilder.Cache.QueryDefinition
{
	[CacheDependency(default(CacheSegmentType), typeof(QueryDefinitionInfo), nameof(QueryDefinitionInfo.GetItemTypeDependencies))]
	internal class QueryDefinitionCacheHelper : IQueryDefinitionCacheHelper
	{
		private readonly ICache _cache;
		private readonly Innovator _innovator;
		/// <summary>
		/// These collaborators are used only to build a QueryDefinitionInfo when the cache asks for
		/// a value for the key.
		/// </summary>
		private readonly Server.Core.Abstractions.Internal.IGetItem _getItem;
		private readonly ICacheProperties _propertiesCache;
		private readonly IGuidModule _guid;
		private readonly IErrorLookup _errorLookup;
		private readonly IXProperties _xProperties;

		internal QueryDefinitionCacheHelper(ICache cache, Innovator innovator, Server.Core.Abstractions.Internal.IGetItem getItem, ICacheProperties propertiesCache, IGuidModule guid, IXProperties xProperties, IErrorLookup errorLookup)
		{
			_cache = cache;
			_innovator = innovator;
			_getItem = getItem;
			_propertiesCache = propertiesCache;
			_guid = guid;
			_errorLookup = errorLookup;
			_xProperties = xProperties;
		}

		private QueryDefinitionInfo GetQueryDefinitionInfoFromCache(string id)
		{
			// The delegate builds the value from the captured id and ignores its key argument, so
			// the key from GetKey and id must name the same definition.
			return _cache.CacheDriver<QueryDefinitionInfo>(
				QueryDefinitionInfo.GetKey(id),
				new GetCacheableValueForCache<QueryDefinitionInfo>(key => QueryDefinitionInfo.GetInstance(id, _innovator, _getItem, _propertiesCache, _guid, _xProperties, _errorLookup)));
		}

		public Aras.QueryBuilder.QueryDefinition GetQueryDefinition(string id)
		{
			// Clone is called on every request, so callers never work on the cached
			// QueryDefinition itself.
			return GetQueryDefinitionInfoFromCache(id).QueryDefinition.Clone();
		}
	}

	internal class QueryDefinitionInfo : ICacheable
	{
		/// <summary>
		/// Ids taken from the Item/id nodes of the definition response; stays null if SelectNodes
		/// returns no list.
		/// </summary>
		private readonly string[]? dependsOnIds;

		internal Aras.QueryBuilder.QueryDefinition QueryDefinition { get; }

		internal string Id { get; }

		private QueryDefinitionInfo(string id, Aras.QueryBuilder.QueryDefinition queryDefinition, string[]? dependsOnIds)
		{
			Id = id;
			QueryDefinition = queryDefinition;
			this.dependsOnIds = dependsOnIds;
		}

		internal static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(new string[]
		{
			"qry_QueryDefinition",
			"qry_QueryItem",
			"qry_QueryReference",
			"qry_QueryParameter",
			"qry_QueryItemSelectProperty",
			"qry_QueryItemSortProperty"
		});

		/// <inheritdoc/>
		public string[] GetGuidsItemDependsOn()
		{
			return dependsOnIds!;
		}

		/// <summary>
		/// The key is a two-element list of a fixed tag and the id, so entries for different
		/// definitions get different keys.
		/// </summary>
		internal static ArrayList GetKey(string id)
		{
			return new ArrayList(2)
			{
				"QueryDefinitionInfoKey",
				id
			};
		}

		/// <summary>
		/// Sends four separate get requests: the definition by id, then its query items, references
		/// and parameters filtered by source_id. A fault in any response throws. The child rows are
		/// then attached to the definition as relationships before parsing.
		/// </summary>
		internal static QueryDefinitionInfo GetInstance(string id, Innovator innovator, Server.Core.Abstractions.Internal.IGetItem getItem, ICacheProperties properties, IGuidModule guid, IXProperties xProperties, IErrorLookup errorLookup)
		{
			Item queryDefinitionQueryItem = innovator.newItem("qry_QueryDefinition", "get");
			queryDefinitionQueryItem.setID(id);

			XmlDocument queryDefinitionResult = new XmlDocument();

			getItem.GetItem_Implementation(queryDefinitionQueryItem.dom.DocumentElement, true, -1, 0, true, queryDefinitionResult);

			if (Soap.HasAnyFault(queryDefinitionResult))
			{
				throw new InnovatorServerException(queryDefinitionResult);
			}

			Item queryItemQueryItem = innovator.newItem("qry_QueryItem", "get");
			queryItemQueryItem.setProperty("source_id", id);

			XmlDocument queryItemResult = new XmlDocument();

			getItem.GetItem_Implementation(queryItemQueryItem.dom.DocumentElement, true, -1, 0, true, queryItemResult);

			if (Soap.HasFault(queryItemResult, true))
			{
				throw new InnovatorServerException(queryItemResult);
			}

			Item queryReferenceQueryItem = innovator.newItem("qry_QueryReference", "get");
			queryReferenceQueryItem.setProperty("source_id", id);

			XmlDocument queryReferenceResult = new XmlDocument();

			getItem.GetItem_Implementation(queryReferenceQueryItem.dom.DocumentElement, true, -1, 0, true, queryReferenceResult);

			if (Soap.HasFault(queryReferenceResult, true))
			{
				throw new InnovatorServerException(queryReferenceResult);
			}

			Item queryParameterQueryItem = innovator.newItem("qry_QueryParameter", "get");
			queryParameterQueryItem.setProperty("source_id", id);

			XmlDocument queryParameterResult = new XmlDocument();

			getItem.GetItem_Implementation(queryParameterQueryItem.dom.DocumentElement, true, -1, 0, true, queryParameterResult);

			if (Soap.HasFault(queryParameterResult, true))
			{
				throw new InnovatorServerException(queryParameterResult);
			}

			// Copies the text of each matched id node into dependsOnIds, in document order.
			XmlNodeList dependsOnIdNodeList = queryDefinitionResult.SelectNodes("Item/id");

			string[]? dependsOnIds = null;

			if (dependsOnIdNodeList != null)
			{
				dependsOnIds = new string[dependsOnIdNodeList.Count];

				for (int i = 0; i < dependsOnIdNodeList.Count; i++)
				{
					string dependsOnId = dependsOnIdNodeList[i].InnerText;

					dependsOnIds[i] = dependsOnId;
				}
			}

			QueryDefinitionParser innovatorParser = new QueryDefinitionParser(new PropertyInfoPropertiesProvider(properties, guid, errorLookup, xProperties));

			XmlElement queryDefinitionNode = (XmlElement)Soap.GetResultNodeFromResponse(queryDefinitionResult).SelectSingleNode("Item");

			// The ?. operator lets a response without a result node yield a null node list.
			XmlNodeList? queryItemNodes = Soap.GetResultNodeFromResponse(queryItemResult)?.SelectNodes("Item");

			XmlNodeList? queryReferenceNodes = Soap.GetResultNodeFromResponse(queryReferenceResult)?.SelectNodes("Item");

			XmlNodeList? queryParameterNodes = Soap.GetResultNodeFromResponse(queryParameterResult)?.SelectNodes("Item");

			// These empty items only hold node lists, so getItemCount and getItemByIndex can walk
			// the raw response nodes.
			Item queryItemItemList = innovator.newItem();
			Item queryReferenceItemList = innovator.newItem();
			Item queryParameterItemList = innovator.newItem();

			queryItemItemList.nodeList = queryItemNodes;
			queryReferenceItemList.nodeList = queryReferenceNodes;
			queryParameterItemList.nodeList = queryParameterNodes;

			Item queryDefinitionItem = innovator.newItem();

			// The wrapper points at the definition node inside its own response document, so the
			// relationships added below land on that node.
			queryDefinitionItem.dom = queryDefinitionNode.OwnerDocument;
			queryDefinitionItem.node = queryDefinitionNode;

			// Relationships are added in a fixed order: query items, then references, then
			// parameters.
			for (int i = 0; i < queryItemItemList.getItemCount(); i++)
			{
				queryDefinitionItem.addRelationship(queryItemItemList.getItemByIndex(i));
			}

			for (int i = 0; i < queryReferenceItemList.getItemCount(); i++)
			{
				queryDefinitionItem.addRelationship(queryReferenceItemList.getItemByIndex(i));
			}

			for (int i = 0; i < queryParameterItemList.getItemCount(); i++)
			{
				queryDefinitionItem.addRelationship(queryParameterItemList.getItemByIndex(i));
			}

			// Parsing needs the relationships attached above. SetIsFiltering then starts from the
			// parsed root query item.
			Aras.QueryBuilder.QueryDefinition queryDefinition = innovatorParser.Parse(queryDefinitionItem);
			SetIsFiltering(queryDefinition.QueryItem);

			return new QueryDefinitionInfo(id, queryDefinition, dependsOnIds);
		}

		/// <summary>
		/// Walks depth-first along OutgoingReferences and returns as soon as it reaches an item
		/// already flagged. This ends cycles: for A→B→A, A and B are marked, the second A is seen
		/// as flagged, and the walk stops. It also means an item flagged before the walk is not
		/// descended into.
		/// </summary>
		private static void SetIsFiltering(QueryItem queryItem)
		{
			if (queryItem.IsFiltering)
			{
				return;
			}

			queryItem.IsFiltering = true;

			foreach (QueryReference queryReference in queryItem.OutgoingReferences)
			{
				SetIsFiltering(queryReference.ChildQueryItem);
			}
		}
	}
}

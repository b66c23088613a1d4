/*
 * Server method that reports how far persisting a relationship family has progressed. Main takes
 * the request item's ID as the family ID, asks the persisting status query for a PersistingStatus
 * and writes the result back as a single item in outDom. The constructor chain builds the
 * Innovator from the server connection. It assembles GetPersistingStatusQuery with a relationship
 * family aggregator built from caches and with a conversion task lookup.
 */
using System.Linq;
using System.Xml;
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.IOM;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using I18N = Aras.I18NUtils.DateTimeConverter;

namespace Aras.DerivedRelationships;

internal sealed class GetPersistingStatus : IInternalMethod
{
	private readonly Innovator _innovator;
	private readonly IQuery<GetPersistingStatusContext, PersistingStatus> _persistingStatusQuery;
	private readonly IErrorLookup _errorLookup;

	public GetPersistingStatus(IServerConnection iomConnection, ICache cache, IGetItem getItem, ICacheProperties cacheProperties, IXProperties xProperties, ICacheLifecycle cacheLifecycle, IGuidModule guid,
		IDatabase database, IErrorLookup errorLookup) : this(IomFactory.CreateInnovator(iomConnection), cache, getItem, cacheProperties, xProperties, cacheLifecycle, guid, database, errorLookup)
	{
	}

	/// <summary>
	/// The same Innovator instance feeds the query definition cache helper, the conversion task
	/// lookup and the stored field used later by ToItem.
	/// </summary>
	private GetPersistingStatus(Innovator innovator, ICache cache, IGetItem getItem, ICacheProperties cacheProperties, IXProperties xProperties, ICacheLifecycle cacheLifecycle, IGuidModule guid,
		IDatabase database, IErrorLookup errorLookup)
		: this(innovator,
			new GetPersistingStatusQuery(innovator,
				new RelationshipFamilyInfoAggregator(
					new CacheRelationshipFamily(cache, database),
					new RelationshipFamilyEventHandlerCache(cache, database),
					cacheLifecycle,
					new QueryDefinitionCacheHelper(
						cache, innovator, getItem, cacheProperties, guid, xProperties, errorLookup),
					new QueryItemCache(cache, database),
					new FamilyElementCache(cache, database, new FamilyElementQueryItemCache(cache, database))),
				new FindConversionTasksForRelationshipFamilyQuery(innovator)), errorLookup)
	{
	}

	public GetPersistingStatus(Innovator innovator, IQuery<GetPersistingStatusContext, PersistingStatus> persistingStatusQuery, IErrorLookup errorLookup)
	{
		_innovator = innovator;
		_persistingStatusQuery = persistingStatusQuery;
		_errorLookup = errorLookup;
	}

	public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
	{
		string requestItemId = Soap.GetNotNullRequestItem(inDom, _errorLookup).GetNotEmptyId(_errorLookup);
		PersistingStatus persistingStatus = _persistingStatusQuery.Ask(new GetPersistingStatusContext(requestItemId));
		Item outputItem = ToItem(persistingStatus);

		// LoadXml replaces the whole content of outDom with the built item's XML.
		outDom.LoadXml(outputItem.dom.OuterXml);
	}

	/// <summary>
	/// Numbers are written with XmlConvert, so they stay culture-invariant, and both dates become
	/// local strings in the session time zone. A null end date becomes an empty string. Failed task
	/// IDs are joined with commas, for example "t1,t2", or left empty when there are none.
	/// </summary>
	private Item ToItem(PersistingStatus status)
	{
		Item item = _innovator.newItem();
		string serverTimeZone = _innovator.getI18NSessionContext().GetTimeZone();
		item.setProperty("percent_complete", XmlConvert.ToString(status.PercentComplete));
		item.setProperty("departure_items_count", XmlConvert.ToString(status.DeparturesCount));
		item.setProperty("start_date", I18N.ToLocalString(serverTimeZone, status.StartDate));
		string endDate = status.EndDate.HasValue ? I18N.ToLocalString(serverTimeZone, status.EndDate.Value) : string.Empty;
		item.setProperty("end_date", endDate);
		item.setProperty("failed_conversion_task_ids", string.Join(",", status.FailedConversionTasksIds));

		return item;
	}
}

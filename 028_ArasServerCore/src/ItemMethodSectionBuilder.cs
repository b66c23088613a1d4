/*
 * Lists the server and client event methods attached to an item's type. BuildReportSection looks
 * up the type id in the item-type cache and queries Server Event and Client Event items whose
 * source is that type. It queries through an Innovator over the injected server connection and
 * turns each event into a row. ApplySectionToReport then places the stored section on the report,
 * so it must come after a build.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using Aras.IOM;
using Models = Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;

namespace Aras.Server.Core
{
  internal class ItemMethodSectionBuilder : IItemAccessReportSectionBuilder
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly Innovator _innovator;
    /// <summary>
    /// Each build creates a new section instance holding its rows.
    /// </summary>
    private Models.ItemMethodSection _itemMethodSection = new Models.ItemMethodSection();

    public ItemMethodSectionBuilder(ICacheItemType cacheItemType, IServerConnection serverConnection)
    {
      _innovator = new Innovator(serverConnection);
      _cacheItemType = cacheItemType;
    }

    /// <summary>
    /// Makes one row per event in the result. The method details come from the event's related
    /// item, and the event name is read from server_event or client_event depending on the flag.
    /// </summary>
    private static List<ItemMethodReportRow> CreateItemTypeMethodReportRows(Item eventItems, bool isServerEvents)
    {
      var length = eventItems.getItemCount();
      var itemMethodReportRows = new List<ItemMethodReportRow>();
      for (int i = 0; i < length; i++)
      {
        var eventItem = eventItems.getItemByIndex(i);
        var methodItem = eventItem.getRelatedItem();
        var methodRow = new ItemMethodReportRow
        {
          MethodId = methodItem.getAttribute("id"),
          MethodName = methodItem.getProperty("keyed_name"),
          EventName = eventItem.getProperty(isServerEvents ? "server_event" : "client_event"),
          MethodType = isServerEvents ? "Server" : "Client"
        };
        itemMethodReportRows.Add(methodRow);
      }
      return itemMethodReportRows;
    }

    /// <summary>
    /// Issues a get for items of the given event type, filtered by source_id, and returns the
    /// applied result.
    /// </summary>
    private Item GetEventItems(string eventType, string itemTypeId)
    {
      Item itemTypeEventItems = this._innovator.newItem();
      itemTypeEventItems.setAttribute("type", eventType);
      itemTypeEventItems.setAction("get");
      itemTypeEventItems.setProperty("source_id", itemTypeId);
      return itemTypeEventItems.apply();
    }

    public void BuildReportSection(Item item)
    {
      string itemTypeId = this._cacheItemType.GetItemTypeId(item.getType());
      var rows = new List<ItemMethodReportRow>();

      // Server event rows are added before client event rows, which fixes their order in the
      // section.
      var itemTypeServerEventItems = GetEventItems("Server Event", itemTypeId);
      rows.AddRange(CreateItemTypeMethodReportRows(itemTypeServerEventItems, true));

      var itemTypeClientEventItems = GetEventItems("Client Event", itemTypeId);
      rows.AddRange(CreateItemTypeMethodReportRows(itemTypeClientEventItems, false));

      this._itemMethodSection = new Models.ItemMethodSection { ItemMethodReportRows = rows };
      
    }

    public void ApplySectionToReport(Models.ItemAccessReport report)
    {
      report.ItemMethodSection = this._itemMethodSection;
    }
  }
}

/*
 * Builds the DAC section of an item access report. It collects the persistent and non-persistent
 * UniDr records whose destination is the given item, then asks which DAC permissions apply in the
 * item's current state. Each applied permission becomes one row: the departure item is fetched,
 * the subdomain permission is swapped in, and a separate section builder runs over that changed
 * item to get the effective permission. BuildReportSection must run before ApplySectionToReport,
 * and each build replaces the previous result.
 */
using Aras.IOM;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Extensions;
using Aras.Server.Core.AccessControl.Reports.ItemAccessReport.Models;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
  internal class ActiveDacPermissionsBuilder : IItemAccessReportSectionBuilder
  {
    private readonly Innovator _innovator;
    private readonly IQuery<GetPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>> _persistentUniDrInfoQuery;
    private readonly IQuery<GetNonPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>> _nonPersistentUniDrInfoQuery;
    private readonly IQuery<GetAppliedDacPermissionInfoContext, IEnumerable<AppliedDacPermissionInfo>> _getAppliedDacPermissionInfoQuery;

    private readonly IItemAccessReportSectionBuilder _activePermissionSectionBuilder;
    private readonly ICacheLifecycle _cacheLifecycle;

    /// <summary>
    /// Starts empty, so applying the section before any build gives an empty sequence rather than
    /// null.
    /// </summary>
    private IEnumerable<ActiveDacPermission> _activeDacPermissions = Enumerable.Empty<ActiveDacPermission>();

    /// <summary>
    /// Used as the state filter when an applied permission names no destination lifecycle state.
    /// </summary>
    private const string AnyStateString = "Any";

    public ActiveDacPermissionsBuilder(
      IServerConnection serverConnection,
      IItemAccessReportSectionBuilder activePermissionSectionBuilder,
      ICacheLifecycle cacheLifecycle,
      IQuery<GetPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>> persistentUniDrInfoQuery,
      IQuery<GetNonPersistentUniDrInfoByDestinationIdContext, IEnumerable<UniDrInfo>> nonPersistentUniDrInfoQuery,
      IQuery<GetAppliedDacPermissionInfoContext, IEnumerable<AppliedDacPermissionInfo>> getAppliedDacPermissionInfoQuery)
    {
      _innovator = new Innovator(serverConnection);
      _activePermissionSectionBuilder = activePermissionSectionBuilder;
      _cacheLifecycle = cacheLifecycle;
      _persistentUniDrInfoQuery = persistentUniDrInfoQuery;
      _nonPersistentUniDrInfoQuery = nonPersistentUniDrInfoQuery;
      _getAppliedDacPermissionInfoQuery = getAppliedDacPermissionInfoQuery;
    }

    public void BuildReportSection(Item item)
    {
      var itemId = item.getID();
      var itemType = item.getAttribute("typeId");
      // Persistent UniDr records are looked up by item id alone. The non-persistent query also
      // receives the type id read from the item's typeId attribute.
      var persistentUniDrInfo = _persistentUniDrInfoQuery
        .Ask(new GetPersistentUniDrInfoByDestinationIdContext(itemId));

      var nonPersistentUniDrInfo = _nonPersistentUniDrInfoQuery
        .Ask(new GetNonPersistentUniDrInfoByDestinationIdContext(itemId, itemType));

      // Both UniDr sets are merged and passed with the item's current_state, so the query can
      // choose the permissions that apply in that state.
      var getAppliedDacPermissionInfoContext = new GetAppliedDacPermissionInfoContext(
        item.getProperty("current_state"),
        persistentUniDrInfo.Concat(nonPersistentUniDrInfo));

      var appliedDacPermissionInfoList = _getAppliedDacPermissionInfoQuery
        .Ask(getAppliedDacPermissionInfoContext);

      // ToArray runs every departure-item fetch now, inside BuildReportSection, rather than when
      // the report is read. Rows are ordered by DAC name, then by root item name.
      _activeDacPermissions = appliedDacPermissionInfoList
        .Select(GetActiveDacPermission)
        .OrderBy(a => a.DacName)
        .ThenBy(a => a.RootItemName)
        .ToArray();
    }

    public void ApplySectionToReport(ItemAccessReport report)
    {
      report.ActiveDacPermissionSection = _activeDacPermissions;
    }

    /// <summary>
    /// Turns one applied DAC permission into a report row. Throws InnovatorServerException with the
    /// error document if the departure item cannot be fetched.
    /// </summary>
    private ActiveDacPermission GetActiveDacPermission(AppliedDacPermissionInfo appliedDacPermission)
    {
      var item = _innovator.newItem();
      item.setAttribute("typeId", appliedDacPermission.DepartureItemTypeId);
      item.setAction("get");
      item.setID(appliedDacPermission.DepartureId);
      item = item.apply();
      if (item.isError())
      {
        throw new InnovatorServerException(item.dom);
      }

      // Read before the overwrite below, so the row can report the root item's own permission next
      // to the active one.
      var originalPermissionId = item.getProperty("permission_id");
      var originalPermissionName = item.getPropertyAttribute("permission_id", "keyed_name");
      // Only the in-memory item changes, because no apply follows. The delegated builder reads
      // permission_id from this item, so it sees the subdomain permission instead of the stored
      // one.
      item.setProperty("permission_id",appliedDacPermission.SubdomainPermissionId);
      item.setPropertyAttribute("permission_id", "keyed_name", appliedDacPermission.SubdomainPermissionName);

      // A throwaway report collects the delegate's ActivePermissionSection. Build and apply run
      // back to back because the delegate's state is overwritten on the next row.
      var activePermissionReport = new ItemAccessReport();
      _activePermissionSectionBuilder.BuildReportSection(item);
      _activePermissionSectionBuilder.ApplySectionToReport(activePermissionReport);
      // A null or empty DestinationLifecycleStateId gives "Any". Otherwise the state's keyed name
      // is taken from the lifecycle cache.
      var appliedStateName = AnyStateString;
      if (!string.IsNullOrEmpty(appliedDacPermission.DestinationLifecycleStateId))
      {
        appliedStateName = _cacheLifecycle.GetLCSInfo(appliedDacPermission.DestinationLifecycleStateId).KeyedName;
      }

      return new ActiveDacPermission
      {
        DacId = appliedDacPermission.DacId,
        DacName = appliedDacPermission.DacName,
        DrfId = appliedDacPermission.DrfId,
        DrfName = appliedDacPermission.DrfName,
        RootItemId = appliedDacPermission.DepartureId,
        RootItemTypeId = appliedDacPermission.DepartureItemTypeId,
        RootItemName = item.getProperty("keyed_name"),
        RootItemTypeName = item.getType(),
        RootPermissionId = originalPermissionId,
        RootPermissionName = originalPermissionName,
        ActivePermission = activePermissionReport.ActivePermissionSection,
        AppliedStateFilter = appliedStateName,
        Team = item.GetReportIdentity("team_id")
      };
    }
  }
}

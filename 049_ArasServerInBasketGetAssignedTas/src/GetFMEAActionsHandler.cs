/*
 * Builds and runs an IOM get of FMEA Action items owned by any identity of the given user,
 * filtered by state. It returns the raw result, which may be an error item for the caller to
 * check.
 */
using System;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.InBasket.Abstractions.Internal;
using Aras.Server.InBasket.GetAssignedTasksInternal;
using Aras.Server.Security;

namespace Aras.Server.InBasket.GetAssignedTasksInternal {
  internal sealed class GetFMEAActionsHandler : IActionHandler<GetFMEAActions, Aras.IOM.Item> {
    private readonly IDatabase _db;
    private readonly ICacheIdentity _cacheIdentity;
    private readonly IServerConnection _iomConnection;
    public GetFMEAActionsHandler(
      IDatabase db,
      ICacheIdentity cacheIdentity,
      IServerConnection iomConnection) {
      _db = db;
      _cacheIdentity = cacheIdentity;
      _iomConnection = iomConnection;
    }
    public Aras.IOM.Item Invoke(GetFMEAActions action) {
      string userId = action.UserID;
      string inBasketViewMode = action.InBasketViewMode;
      var innovator = new Aras.IOM.Innovator(_iomConnection);
      Aras.IOM.Item actAssignItems = innovator.newItem("FMEA Action", "get");
      var identitiesManager = IdentitiesManager.Create(_db.InnDatabase, _cacheIdentity, userId);
      // AllIdentitiesSqlList used with the in condition lets ownership by any of the user's
      // identities match.
      actAssignItems.setProperty("owned_by_id", identitiesManager.AllIdentitiesSqlList);
      actAssignItems.setPropertyCondition("owned_by_id", "in");
      // The select list names exactly the properties that the row renderer and the actual-date
      // filter read later.
      actAssignItems.setAttribute("select",
          "id, owned_by_id, locked_by_id, keyed_name, state, created_on, milestone_due_date, milestone_comment, milestone_name, milestone_actual_date");
      // View mode "Both" matches Pending or Active; any other value is used as the state itself,
      // so "Active" returns only Active actions.
      if (string.Equals(inBasketViewMode, "Both", StringComparison.Ordinal)) {
        actAssignItems.setProperty("state", "'Pending', 'Active'");
        actAssignItems.setPropertyAttribute("state", "condition", "in");
      } else {
        actAssignItems.setProperty("state", inBasketViewMode);
      }
      var result = actAssignItems.apply();
      return result;
    }
  }
}

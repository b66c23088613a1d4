/*
 * Returns the item_number of the item with the given id. It searches Part first, then Part Family,
 * and returns null when neither has the item.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.InBasket.GetAssignedTasksInternal;

namespace Aras.Server.InBasket.GetAssignedTasksInternal {
  internal sealed class GetPartItemNumberHandler : IActionHandler<GetPartItemNumber, string> {
    private readonly IServerConnection _iomConnection;
    public GetPartItemNumberHandler(IServerConnection iomConnection) {
      _iomConnection = iomConnection;
    }
    public string? Invoke(GetPartItemNumber action) {
      string partID = action.PartID;
      var innovator = new Aras.IOM.Innovator(_iomConnection);
      Aras.IOM.Item partsGetResult = innovator.newItem("Part", "get");
      partsGetResult.setProperty("id", partID);
      partsGetResult.setAttribute("select", "item_number");
      partsGetResult = partsGetResult.apply();
      // Part Family is tried only when the Part query returned nothing; its result then replaces
      // the first one.
      if (partsGetResult.isEmpty()) {
        partsGetResult = innovator.newItem("Part Family", "get");
        partsGetResult.setProperty("id", partID);
        partsGetResult.setAttribute("select", "item_number");
        partsGetResult = partsGetResult.apply();
      }
      // When both queries come back empty, the result is null rather than an error string.
      if (partsGetResult.isEmpty()) {
        return null;
      }
      return partsGetResult.getProperty("item_number");
    }
  }
}

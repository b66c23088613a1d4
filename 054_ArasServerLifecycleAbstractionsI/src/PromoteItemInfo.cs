/*
 * Read-only holder for an item's creator, manager, owner, team and current state ids, all set by
 * the constructor.
 */
namespace Aras.Server.Lifecycle.Abstractions.Internal
{
  public class PromoteItemInfo
  {
    public string CreatedById { get; }
    public string ManagedById { get; }
    public string OwnedById { get; }
    public string CurrentStateId { get; }
    public string TeamId { get; }

    /// <summary>
    /// Arguments take teamId before currentStateId, unlike the order of the properties.
    /// </summary>
    public PromoteItemInfo(string createdById
      , string managedById
      , string ownedById
      , string teamId
      , string currentStateId)
    {
      CurrentStateId = currentStateId;
      CreatedById = createdById;
      ManagedById = managedById;
      OwnedById = ownedById;
      TeamId = teamId;
    }
  }
}

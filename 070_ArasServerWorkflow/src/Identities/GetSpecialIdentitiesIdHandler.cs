/*
 * Reads the creator, owner and manager ids of one item and packs them into a SpecialIdentities
 * value. Only the creator id is mapped further, through the Alias lookup.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Identities;

#nullable enable

namespace Aras.Server.Workflow.Identities
{
  internal sealed class GetSpecialIdentitiesIdHandler : IActionHandler<GetSpecialIdentitiesId, SpecialIdentities>
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public GetSpecialIdentitiesIdHandler(ICacheItemType cacheItemType, IGetItem getItem, IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
      _cacheItemType = cacheItemType;
      _getItem = getItem;
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    public SpecialIdentities Invoke(GetSpecialIdentitiesId action)
    {
      // The item type is found by id so its table can be queried for the three person fields.
      var typeInfo = _cacheItemType.GetItemType(CriteriaType.Id, action.TypeId);
      IInnovatorDataSet rs = _getItem.GetItemInfoFromDatabase(
        typeInfo, new[] { "created_by_id", "owned_by_id", "managed_by_id" },
        new ItemCriteria(_errorLookup, "id", action.Id));

      // Null columns become empty strings, so callers never see null in SpecialIdentities.
      var createdById = rs.GetValue<string>("created_by_id") ?? string.Empty;
      var ownedById = rs.GetValue<string>("owned_by_id") ?? string.Empty;
      var managedById = rs.GetValue<string>("managed_by_id") ?? string.Empty;

      // The alias lookup runs only for a non-empty creator; owner and manager are returned as
      // stored.
      if (!string.IsNullOrEmpty(createdById))
        createdById = _actionProcessor.Process(new GetAliasRelatedId(createdById));

      // The argument order is creator, manager, owner.
      return new SpecialIdentities(createdById, managedById, ownedById);
    }
  }
}

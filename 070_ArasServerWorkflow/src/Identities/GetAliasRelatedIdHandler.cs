/*
 * Turns a source id into the related_id of the matching Alias item, which the special-identities
 * lookup uses to map a creator id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Identities;

#nullable enable

namespace Aras.Server.Workflow.Identities
{
  internal sealed class GetAliasRelatedIdHandler : IActionHandler<GetAliasRelatedId, string>
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;

    public GetAliasRelatedIdHandler(ICacheItemType cacheItemType, IGetItem getItem, IErrorLookup errorLookup)
    {
      _cacheItemType = cacheItemType;
      _getItem = getItem;
      _errorLookup = errorLookup;
    }

    public string Invoke(GetAliasRelatedId action)
    {
        // The Alias item type is resolved by name from the item-type cache on every call.
        var aliasType = _cacheItemType.GetItemType(CriteriaType.Name, "Alias");
        IInnovatorDataSet qresult = _getItem.GetItemInfoFromDatabase(aliasType,
            new[] { "related_id" },
            new ItemCriteria(_errorLookup, "source_id", action.SourceId));
        // Only the related_id column was requested, and the value comes back as a string from
        // whatever row the data set is positioned on.
        return qresult.GetValue<string>("related_id");
    }
  }
}

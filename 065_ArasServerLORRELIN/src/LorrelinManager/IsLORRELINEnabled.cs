/*
 * Decides whether LORRELIN applies to an item. First it looks for a discussion definition on the
 * item's config id. If none is found, it asks whether the item type has a discussion template.
 * When a FeedTemplateCache is supplied, the per-type template answer is read from it and stored in
 * it.
 */
using Aras.Mediator;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record IsLORRELINEnabled(
    string TypeName,
    string ItemTypeId,
    string ConfigId,
    FeedTemplateCache? FeedTemplateCache) : IAction<bool>;

internal sealed class IsLORRELINEnabledHandler : IActionHandler<IsLORRELINEnabled, bool>
{
    private readonly IActionProcessor _actionProcessor;

    public IsLORRELINEnabledHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public bool Invoke(IsLORRELINEnabled action)
    {
        string typeName = action.TypeName;
        string itemTypeId = action.ItemTypeId;
        string configId = action.ConfigId;
        FeedTemplateCache? feedTemplateCache = action.FeedTemplateCache;
        // The per-item check runs only when a config id is given. A false result does not end the
        // method: it falls through to the type-level template check.
        if (!string.IsNullOrEmpty(configId))
        {
            bool hasDiscussionDef = _actionProcessor.Process(new DoesItemHaveDiscussionDefinition(typeName, configId));
            if (hasDiscussionDef)
                return true;
        }

        if (feedTemplateCache != null)
        {
            bool? discussionTemplateInCache = feedTemplateCache.DoesItemTypeHaveDiscussionTemplate(typeName, itemTypeId);
            // A null answer from the cache means the type was not cached yet. Only then is the
            // database queried, and the result stored, so later calls for the same type skip the
            // query.
            if (!discussionTemplateInCache.HasValue)
            {
                discussionTemplateInCache = _actionProcessor.Process(new DoesItemTypeHaveDiscussionTemplate(typeName));
                feedTemplateCache.AddItemTypeWhichHaveDiscussionTemplate(typeName, discussionTemplateInCache.Value);
            }
            return discussionTemplateInCache.Value;
        }

        // With no cache, every call queries the database.
        var doesItemHaveDiscussionTemplateQuery = new DoesItemTypeHaveDiscussionTemplate(typeName);
        var hasDiscussionTemplate = _actionProcessor.Process(doesItemHaveDiscussionTemplateQuery);
        return hasDiscussionTemplate;
    }
}

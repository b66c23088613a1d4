/*
 * Immutable action record with no declared result that bundles an item type, per-item transition
 * info, the items to promote and an XML event context.
 */
using System.Collections.Generic;
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.ItemTypeEvents
{
    /// <summary>
    /// Both maps use string keys; TransitionsByItemId is typed by interface.
    /// </summary>
    internal sealed record CallItemTypeOnBeforePromote(
        ItemTypeInfo ItemTypeInfo,
        IDictionary<string, LifeCycleTransitionInfo> TransitionsByItemId,
        Dictionary<string, PromoteItemInfo> ItemsToPromote,
        XmlDocument EventContextDom) : IAction;
}

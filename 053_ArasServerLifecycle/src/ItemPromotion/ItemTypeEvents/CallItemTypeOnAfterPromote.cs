/*
 * Carries as one IAction message the item type, a string-keyed map of lifecycle transitions, the
 * items to promote and an XML event context.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Lifecycle.ItemPromotion.ItemTypeEvents;

internal sealed record CallItemTypeOnAfterPromote(ItemTypeInfo ItemTypeInfo, 
    IDictionary<string, LifeCycleTransitionInfo> TransitionsByItemId, 
    Dictionary<string, PromoteItemInfo> ItemsToPromote, 
    XmlDocument EventContextDom) : IAction;

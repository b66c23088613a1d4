/*
 * Declares a factory that builds bool-returning actions for item type lifecycle promote and reset
 * events, each from the item type, an input XML document, event-specific data and an untyped event
 * data object.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Events
{
    public interface IItemTypeLifecycleEventsActionFactory
  {
    IAction<bool> CreateOnBeforePromoteAction(ItemTypeInfo itemType, XmlDocument inDom, EventSpecificData eventSpecificData, object eventData);
    IAction<bool> CreateOnAfterPromoteAction(ItemTypeInfo itemType, XmlDocument inDom, EventSpecificData eventSpecificData, object eventData);
    /// <summary>
    /// Unlike the before and after promote variants, this one and the promote action also receive
    /// an output XML document.
    /// </summary>
    IAction<bool> CreateOnAfterResetLifecycleAction(ItemTypeInfo itemType, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData, object eventData);
    IAction<bool> CreateOnPromoteAction(ItemTypeInfo itemType, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData, object eventData);
  }
}

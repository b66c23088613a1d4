/*
 * Builds the server-event actions for an item type's lifecycle events, with one factory method for
 * each of onBeforePromote, onPromote, onAfterPromote and onAfterResetLifecycle. Each method
 * returns an ExecuteOnXxxServerEvent that carries the item type, input and output documents,
 * event-specific data and the event name string.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MetaData.ItemType.Events.Default;
using Aras.Server.Lifecycle.Abstractions.Internal.Events;

namespace Aras.Server.Lifecycle.Events
{
    internal sealed class DefaultItemTypeLifecycleEventsActionFactory : IItemTypeLifecycleEventsActionFactory
    {
        public IAction<bool> CreateOnBeforePromoteAction(
            ItemTypeInfo itemType,
            XmlDocument inDom,
            EventSpecificData eventSpecificData,
            object eventData)
        {
            // The before-promote action gets a fresh output document created here, and the caller
            // is given no reference to it.
            var outDom = BaseXml.CreateNewXMLDocument();
            return new ExecuteOnXxxServerEvent(
                itemType,
                inDom,
                outDom,
                "onBeforePromote",
                eventSpecificData,
                eventData);
        }

        public IAction<bool> CreateOnPromoteAction(
            ItemTypeInfo itemType,
            XmlDocument inDom,
            XmlDocument outDom,
            EventSpecificData eventSpecificData,
            object eventData)
        {
            // Unlike the before and after variants, onPromote writes into the output document that
            // the caller supplies.
            return new ExecuteOnXxxServerEvent(
                itemType,
                inDom,
                outDom,
                "onPromote",
                eventSpecificData,
                eventData);
        }

        public IAction<bool> CreateOnAfterPromoteAction(
            ItemTypeInfo itemType,
            XmlDocument inDom,
            EventSpecificData eventSpecificData,
            object eventData)
        {
            // As with onBeforePromote, the after-promote output document is new and private to the
            // returned action.
            var outDom = BaseXml.CreateNewXMLDocument();
            return new ExecuteOnXxxServerEvent(
                itemType,
                inDom,
                outDom,
                "onAfterPromote",
                eventSpecificData,
                eventData);
        }

        public IAction<bool> CreateOnAfterResetLifecycleAction(
            ItemTypeInfo itemType,
            XmlDocument inDom,
            XmlDocument outDom,
            EventSpecificData eventSpecificData,
            object eventData)
        {
            // Reset-lifecycle events also use the caller's output document.
            return new ExecuteOnXxxServerEvent(
                itemType,
                inDom,
                outDom,
                "onAfterResetLifecycle",
                eventSpecificData,
                eventData);
        }
    }
}

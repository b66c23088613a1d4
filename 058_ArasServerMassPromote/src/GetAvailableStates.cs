/*
 * Answers a request for the lifecycle states each listed item can move to next. Main takes the
 * request item and, for every child Item under its Relationships, asks the server for
 * getItemNextStates. Where that call succeeds, the reachable states are written back into that
 * child as a nested Relationships list giving each state's type, id and name. Children whose call
 * throws or returns an error are left unchanged. The edited request item itself is then wrapped in
 * a SOAP envelope and loaded into outDom as the response.
 */
using System;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MassPromote
{
    internal
    class GetAvailableStates : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;

        public
        GetAvailableStates(IErrorLookup errorLookup, IServerConnection serverConnection)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
        }

        public
        void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // The response is built by editing this request node in place, so the changes made to
            // the children below are what the caller receives.
            var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var innovator = new Innovator(_serverConnection);
            foreach(XmlElement childItem in item.SelectNodes("Relationships/Item"))
                FetchAvailableStates(childItem, innovator);
            
            outDom.LoadXml(item.OuterXml.WrapInEnvelope());
        }

        private static
        void FetchAvailableStates(XmlElement item, Innovator innovator)
        {
            var message = innovator.newItem();
            message.setType(item.GetAttribute("type"));
            message.setID(item.GetAttribute("id"));
            message.setAction("getItemNextStates");

            Item result;
            try
            {
                result = message.apply();
            }
            catch (Exception)
            {
                // Ignore exceptions. If item does not support 'getItemNextStates' action, just skip it.
                return;
            }

            // An error result is skipped the same way as a thrown exception, so that child gets no
            // Relationships element.
            if (!result.isError())
                SetAvailableStates(item, result);
        }

        private static
        void SetAvailableStates(XmlElement item, Item response)
        {
            var relationships = item.OwnerDocument.CreateElement("Relationships");
            item.AppendChild(relationships);
            // Each result row describes one transition; only its to_state property item becomes an
            // entry, and rows without one are skipped.
            for (var i = 0; i < response.getItemCount(); ++i)
            {
                var availableState = response.getItemByIndex(i).getPropertyItem("to_state");
                if (availableState == null)
                    continue;
                
                var stateNode = item.OwnerDocument.CreateElement("Item");
                stateNode.SetAttribute("type", availableState.getType());
                stateNode.SetAttribute("id",availableState.getID());
                stateNode.SetAttribute("name", availableState.getProperty("name"));
                relationships.AppendChild(stateNode);
            }

            // Dropping the empty container makes a child with no usable states look the same as
            // one whose lookup failed.
            if (relationships.ChildNodes.Count == 0)
                item.RemoveChild(relationships);
        }
    }
}

/*
 * Reshapes a life cycle map response into a flat list of its states before the shared converter
 * renders it as OData JSON. The constructor copies every Life Cycle State relationship of every
 * map into a new result node, marks which state is the map's start state, and drops source_id. The
 * query options then select the is_start_state value made here.
 */
namespace Aras.Server.Models
{
    using System;
    using System.Xml;
    using Aras.Server.Core;
    using Aras.Server.OData;

    internal class GetLifeCycleStatesMetadataResponse : GetItemMetadataResponse
    {
        public GetLifeCycleStatesMetadataResponse(
            XmlDocument response,
            IODataMetadata oDataMetadata,
            Uri requestUri)
            : base(
                response,
                oDataMetadata,
                requestUri)
        {
            ServiceMethod = "GetLifeCycleStates";

            var newDocument = BaseXml.CreateNewXMLDocument();
            var newResultNode = Soap.MakeBordersImplementation(newDocument);

            var lifeCycleMaps = response.SelectNodes("//Result/Item[@type='Life Cycle Map']");
            foreach (XmlNode map in lifeCycleMaps)
            {
                // Compared below with each state's id attribute: a state whose id equals this
                // value gets is_start_state 1, and every other state gets 0.
                var startStateId = XmlItem.GetItemProperty(map, "start_state");
                var states = map.SelectNodes("./Relationships/Item[@type='Life Cycle State']");

                foreach (XmlElement state in states)
                {
                    // New result node and life cycle state item
                    var newState = (XmlElement)newResultNode.OwnerDocument.ImportNode(state, true);
                    // The state is imported deep into the new document first, because nodes owned
                    // by response cannot be appended there directly.
                    newResultNode.AppendChild(newState);

                    string stateId = newState.GetAttribute("id");

                    // Set the 'is_start_state' property
                    XmlItem.SetItemProperty(newState, "is_start_state", stateId == startStateId
                        ? "1"
                        : "0");

                    // Remove the unnecessary properties
                    XmlItem.RemoveItemProperty(newState, "source_id");
                }
            }

            // Replaces the response set by the base constructor; when there are no maps, the
            // result holds no states.
            Response = newDocument;
        }

        public override Uri GetRequestSpecificUrl(Uri serviceRootUrl)
        {
            return new Uri(serviceRootUrl, "Life Cycle State");
        }

        public override string GetRequestQueryOptions()
        {
            return "$select=id" +
                ",name" +
                ",label" +
                ",is_start_state";
        }
    }
}

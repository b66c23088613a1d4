/*
 * Provides shared set-up for the converter entry points. It wraps the request item of the incoming
 * document in an IOM Item and a ConversionTask, rejects the request if the task ID is null or
 * empty, and returns the task together with the raw request node.
 */
using System;
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal sealed class InvokeStandardConverterSetUpHandler : IActionHandler<InvokeStandardConverterSetUp, (ConversionTask ctask, XmlElement itemNode)>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IServerConnection _serverConnection;

        public InvokeStandardConverterSetUpHandler(IErrorLookup errorLookup, IServerConnection serverConnection)
        {
            _errorLookup = errorLookup;
            _serverConnection = serverConnection;
        }

        public (ConversionTask ctask, XmlElement itemNode) Invoke(InvokeStandardConverterSetUp action)
        {
            XmlElement requestItemNode = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

            Item ctaskItem = new Innovator(_serverConnection).newItem();
            // The item uses the request document itself rather than a copy, so edits made through
            // ctask land in inDom.
            ctaskItem.dom = action.InDom;
            ctaskItem.node = requestItemNode;

            ConversionTask ctask = new ConversionTask()
            {
                Item = ctaskItem
            };

            // A request item with an empty ID stops here, before any converter is called.
            if (string.IsNullOrEmpty(ctask.ID))
            {
                throw new InvalidOperationException(_errorLookup.Lookup("Conversion_ConversionTaskIDPropertyIsNullOrEmpty"));
            }
            
            return (ctask, requestItemNode);
        }
    }
}

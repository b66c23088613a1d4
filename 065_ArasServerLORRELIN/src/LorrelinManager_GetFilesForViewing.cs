/*
 * Implements the server method that gathers files for viewing from the items related to a request
 * item. The handler consumes a license, extracts the related Item elements, passes them to the
 * file collection action and replaces the output document with that action's result.
 */
#region Using libraries

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;

#endregion

namespace Aras.Server.LORRELIN
{
    /// <summary> 
    /// GetFilesForViewing method.
    /// </summary>
    internal class GetFilesForViewing : Aras.Server.Core.IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public GetFilesForViewing(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region IInternalMethod Members

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new GetFilesForViewingAction(inDom, outDom));
        }

        #endregion
    }

    internal sealed class GetFilesForViewingHandler : IActionHandler<GetFilesForViewingAction>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetFilesForViewingHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(GetFilesForViewingAction action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;

            // Consume license
            _actionProcessor.Process(new Aras.Server.Lorrelin.LorrelinManager.EnsureConsumeLicense());

            XmlNodeList reverseRelationships = _actionProcessor.Process(new GetItemsToProcess(inDom));
            var result = _actionProcessor.Process(new Aras.Server.Lorrelin.LorrelinManager.FilesForViewing.CollectFilesForViewing(reverseRelationships));

            //preparing result
            outDom.RemoveAll();
            // outDom was cleared just above, so the imported result element becomes its only
            // content.
            BaseXml.ImportNode(result.DocumentElement, outDom, outDom);
        }
    }

    internal sealed class GetItemsToProcessHandler : IActionHandler<GetItemsToProcess, XmlNodeList>
    {
        private readonly IErrorLookup _errorLookup;

        public GetItemsToProcessHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public XmlNodeList Invoke(GetItemsToProcess action)
        {
            XmlDocument inputDocument = action.Document;

            XmlElement requestItem;

            // When the root is not an Item, for example a SOAP envelope, the request item is
            // copied into a fresh document so that it becomes the root. This matters because the
            // XPath below is absolute and starts at the document root, so it would match nothing
            // under an envelope.
            if (!string.Equals(inputDocument.DocumentElement.Name, "Item", StringComparison.Ordinal))
            {
                var singleItemDoc = BaseXml.CreateNewXMLDocument();
                BaseXml.ImportNode(Soap.GetNotNullRequestItem(inputDocument, _errorLookup), singleItemDoc, singleItemDoc);
                requestItem = Soap.GetNotNullRequestItem(singleItemDoc, _errorLookup);
            }
            else
            {
                requestItem = Soap.GetNotNullRequestItem(inputDocument, _errorLookup);
            }

            // Selects the Item children of Relationships under the root Item; a request without
            // relationships yields an empty list, not null.
            return requestItem.SelectNodes("/Item/Relationships/Item");
        }
    }
}

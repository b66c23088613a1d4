/*
 * Implements the server method that disables a secure message as a chain of actions run through
 * the shared action processor. The entry class only wraps the documents in an action. Its handler
 * consumes a license, gets the validated message item, fetches User name fields, runs the disable
 * operation and copies the result into the output document. Validation requires a SecureMessage
 * item with an id, then reads the message while temporarily granted the SecureMessageReaderWriter
 * identity.
 */
#region Using libraries

using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;

#endregion

namespace Aras.Server.LORRELIN
{
    /// <summary> 
    /// DisableSecureMessage method.
    /// </summary>
    /// <remarks>
    /// This method get messageId from input and process it by secure message manager item. 
    /// </remarks>
    internal class DisableSecureMessage : Aras.Server.Core.IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public DisableSecureMessage(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region IInternalMethod Members

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new DisableSecureMessageAction(inDom, outDom));
        }

        #endregion
    }

    internal sealed class DisableSecureMessageHandler : IActionHandler<DisableSecureMessageAction>
    {
        private readonly IActionProcessor _actionProcessor;

        public DisableSecureMessageHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(DisableSecureMessageAction action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;
           
            // Consume license
            _actionProcessor.Process(new Aras.Server.Lorrelin.LorrelinManager.EnsureConsumeLicense());

            // License consumption runs before any lookup, so the message is read only after that
            // step has returned.
            XmlElement requestItem = _actionProcessor.Process(new GetMessageItemForSecureMessage(inDom));

            // The User get request selects only the four name fields, which are passed to the
            // disable operation together with the message item.
            string userSearchQuery = "<Item type='User' action='get' select='keyed_name, login_name, first_name, last_name'/>";
            var userItemElement = _actionProcessor.Process(new GetUserItem(userSearchQuery));

            var resultDoc = _actionProcessor.Process(new Aras.Server.Lorrelin.LorrelinManager.SecureMessage.ExecuteDisableSecureMessage(userItemElement, requestItem));

            // Clearing outDom first leaves the imported result element as its only root; a deep
            // import is needed because the result belongs to a different document.
            outDom.RemoveAll();
            outDom.AppendChild(outDom.ImportNode(resultDoc.DocumentElement, true));
        }
    }

    internal sealed class GetMessageItemForSecureMessageHandler : IActionHandler<GetMessageItemForSecureMessage, XmlElement>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public GetMessageItemForSecureMessageHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public XmlElement Invoke(GetMessageItemForSecureMessage action)
        {
            XmlDocument requestDocument = action.RequestDocument;

            XmlElement requestItem = Soap.GetNotNullRequestItem(requestDocument, _errorLookup);
            // The type check ignores case, so 'securemessage' passes; any other type, or a missing
            // type attribute (read as an empty string), is rejected before anything is read.
            if (!string.Equals(requestItem.GetAttribute("type"), "SecureMessage", StringComparison.OrdinalIgnoreCase))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_TypeShouldBeSecureMessage"));
            }

            if (string.IsNullOrEmpty(XmlItem.GetItemProperty(requestItem, "id")))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("LORRELIN_ItemShouldHaveId"));
            }

            // The read runs under the elevated identity in a separate handler; a fault returned
            // inside the result document, rather than thrown, is turned into an exception here
            // with the fault text inserted into the localized message.
            var resultDoc = _actionProcessor.Process(new RequestMessageItemAsSecureMessageReaderWriter(requestDocument));

            if (Soap.HasAnyFault(resultDoc))
            {
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("LORRELIN_FailedToGetMessage"), Soap.GetFaultString(resultDoc)));
            }

            return Soap.GetNotNullRequestItem(resultDoc, _errorLookup);
        }
    }

    internal sealed class RequestMessageItemAsSecureMessageReaderWriterHandler : IActionHandler<RequestMessageItemAsSecureMessageReaderWriter, XmlDocument>
    {
        private readonly ISecurityPermissions _secPermissions;
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;

        public RequestMessageItemAsSecureMessageReaderWriterHandler(ISecurityPermissions secPermissions, IGetItem getItem, IErrorLookup errorLookup)
        {
            _secPermissions = secPermissions;
            _getItem = getItem;
            _errorLookup = errorLookup;
        }

        public XmlDocument Invoke(RequestMessageItemAsSecureMessageReaderWriter action)
        {
            XmlDocument requestDocument = action.RequestDocument;
            var resultDoc = BaseXml.CreateNewXMLDocument();
            try
            {
                var secMsReaderWriter = Aras.Server.Security.Identity.GetByName("SecureMessageReaderWriter");
                // The grant is disposed when the using block exits, so the
                // SecureMessageReaderWriter identity applies only to this single get call.
                using (_secPermissions.GrantIdentity(secMsReaderWriter))
                {
                    _getItem.GetItem(requestDocument, resultDoc);
                }
            }
            catch
            {
                // Any exception from the identity lookup, the grant or the get is replaced by a
                // permissions error. The original exception is not kept, and the fault string
                // comes from whatever resultDoc holds at that point.
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("LORRELIN_NotEnoughPermissionsToDisableSM"), Soap.GetFaultString(resultDoc)));
            }
            return resultDoc;
        }
    }
}

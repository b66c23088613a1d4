/*
 * Unpacks a send-email request from the incoming SOAP document and hands it on for validation and
 * sending. The request item must carry an identity-name element and an EMail Message item inside
 * its email wrapper element. If either is absent, a general server fault with a looked-up message
 * is written to the output document and nothing is sent. Otherwise the wrapper is stripped and
 * ValidateAndSendEmail receives the request item, the email item, the identity name and the output
 * document.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Mailing.Abstractions.ApplyItem;
using Aras.Server.Mailing.Abstractions.Internal.ValidateSendEmail;
using System.Xml;

namespace Aras.Server.Mailing.ApplyItem
{
    internal sealed class SendEmailHandler: IActionHandler<SendEmail>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public SendEmailHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(SendEmail action)
        {
            XmlDocument inDom = action.InDom;
            XmlDocument outDom = action.OutDom;

            XmlElement requestItem = Core.Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string identityName = BaseXml.GetNodeElement(requestItem, "___aras_email_identity_name___");
            if (identityName == null)
            {
                string msg_IdentityNotInDom = _errorLookup.Lookup("SendEmail_identityNotInDom");
                Core.Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, msg_IdentityNotInDom, "Identity name not found in Dom");
                return;
            }
            XmlElement email = (XmlElement)requestItem.SelectSingleNode("___aras_email_item___/Item[@type='EMail Message']");
            
            if (email == null)
            {
                string msg_mail_null = _errorLookup.Lookup("SendEmail_emailNotInDom");
                Core.Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, msg_mail_null, "EMail Message not found in Dom");
                return;
            }

            // The email element is still held in a variable after its wrapper is removed, so the
            // request item passed on no longer contains the email item but the email is still
            // forwarded separately.
            requestItem.RemoveChild(requestItem.SelectSingleNode("___aras_email_item___"));
            
            _actionProcessor.Process(new ValidateAndSendEmail(requestItem, email, identityName, outDom));
        }
    }
}

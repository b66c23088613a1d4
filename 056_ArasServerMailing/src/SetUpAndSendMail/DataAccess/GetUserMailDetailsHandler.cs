/*
 * Looks up the sender's email and full name, then queries the Identity whose name is the recipient
 * argument, reusing the same two documents for both queries. The sender is the logged-on user when
 * no login name is given, otherwise the user with that login name. Both documents are returned so
 * the caller can inspect the raw results. When the user or their email is not found, the method
 * returns early with null email and name, and the documents still hold the user query.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using System.Xml;

namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess
{
    internal sealed class GetUserMailDetailsHandler : IActionHandler<GetUserMailDetails, (XmlDocument getUserInDom, XmlDocument getUserOutDom, string email, string fullName)>
    {
        private readonly IGetItem _getItem;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly ITransactionManager _transactionManger;
        private readonly IActionProcessor _actionProcessor;

        public GetUserMailDetailsHandler(IActionProcessor actionProcessor, IGetItem getItem, ITransactionManager transactionManager, ILogonUserInfo logonUserInfo)
        {
            _getItem = getItem;
            _logonUserInfo = logonUserInfo;
            _transactionManger = transactionManager;
            _actionProcessor = actionProcessor;
        }

        public (XmlDocument, XmlDocument, string, string) Invoke(GetUserMailDetails action)
        {
            string fromUser = action.fromUser;
            string to_identity = action.to_identity;
            //Find the User Email.
            XmlDocument getUserInDom = Core.BaseXml.CreateNewXMLDocument();
            XmlDocument getUserOutDom = Core.BaseXml.CreateNewXMLDocument();
            XmlElement getUserItem = getUserInDom.CreateElement("Item");
            getUserInDom.AppendChild(getUserItem);
            getUserItem.SetAttribute("type", "User");
            getUserItem.SetAttribute("select", "email,first_name,last_name");
            // An empty or null fromUser means the current session user, looked up by id rather
            // than by login name.
            if (string.IsNullOrEmpty(fromUser))
                getUserItem.SetAttribute("id", _logonUserInfo.ArasUserId);
            else
                Core.XmlItem.SetItemProperty(getUserItem, "login_name", fromUser);
            _getItem.GetItem(getUserInDom, getUserOutDom);

            // The result path accepts Envelope and Body elements either in the SOAP envelope
            // namespace or with no namespace.
            XmlElement user = (XmlElement)getUserOutDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item[@type='User']");
            if (user == null)
                return (getUserInDom, getUserOutDom, null, null);

            string email = Core.BaseXml.GetNodeElement(user, "email");
            if (string.IsNullOrEmpty(email))
                return (getUserInDom, getUserOutDom, null, null);
            // Names are joined with one space, so first name Ann and last name Lee give "Ann Lee";
            // if either part is null, only the space and the other part remain.
            string fullName = Core.BaseXml.GetNodeElement(user, "first_name") + " " + Core.BaseXml.GetNodeElement(user, "last_name");
            // Both documents are cleared only after the email and name have been read out, so they
            // can be reused for the Identity query and its result.
            getUserInDom.RemoveAll();
            getUserOutDom.RemoveAll();

            getUserItem = (XmlElement)getUserInDom.AppendChild(getUserInDom.CreateElement("Item"));
            getUserItem.SetAttribute("type", "Identity");
            getUserItem.SetAttribute("select", "id, is_alias");
            Core.XmlItem.SetItemProperty(getUserInDom.DocumentElement, "name", to_identity);

            // The Identity result is left unparsed in getUserOutDom for the caller to read.
            _getItem.GetItem(getUserInDom, getUserOutDom);

            return (getUserInDom, getUserOutDom, email, fullName);
        }
    }
}

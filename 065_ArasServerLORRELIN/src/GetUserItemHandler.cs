/*
 * Fetches the user item of the logged-on user. It parses the caller's item XML, stamps the current
 * user's id onto the root element, runs it through the item getter and returns the item from the
 * response. A fault in the response becomes an exception that names the user id.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Mediator;
using System.Globalization;

namespace Aras.Server.LORRELIN
{
    sealed class GetUserItemHandler :
        IActionHandler<GetUserItem, XmlElement>
    {
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IGetItem _getItem;
        private readonly IErrorLookup _errorLookup;

        public GetUserItemHandler(
            ILogonUserInfo logonUserInfo,
            IGetItem getItem,
            IErrorLookup errorLookup)
        {
            _logonUserInfo = logonUserInfo;
            _getItem = getItem;
            _errorLookup = errorLookup;
        }

        public XmlElement Invoke(GetUserItem action)
        {
            var currentUserId = _logonUserInfo.ArasUserId;

            var requestEx = BaseXml.CreateNewXMLDocument();
            // The caller's XML chooses what is fetched, such as the selected properties. LoadXml
            // throws if the text is not well-formed.
            requestEx.LoadXml(action.UserItemXml);
            // Any id already present in the XML is overwritten, so the caller can never choose
            // which user is read.
            requestEx.DocumentElement.SetAttribute("id", currentUserId);

            var responseEx = BaseXml.CreateNewXMLDocument();
            _getItem.GetItem(requestEx, responseEx);

            if (Soap.HasAnyFault(responseEx))
            {
                // The user id fills the first placeholder of the message and the fault text fills
                // the second.
                throw new InnovatorServerException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        _errorLookup.Lookup("LORRELIN_FailedToGetUserItemById"),
                        currentUserId,
                        Soap.GetFaultString(responseEx)
                    ));
            }

            return Soap.GetNotNullRequestItem(responseEx, _errorLookup);
        }
    }
}

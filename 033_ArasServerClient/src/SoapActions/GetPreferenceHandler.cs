/*
 * Reads the logged-on user's Preference item together with its relationships of one requested
 * type. The user id is first resolved to an identity id, which is then formatted into the
 * identity_id filter. The GetItem response is returned unchanged.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetPreferenceHandler : IActionHandler<GetPreference, XmlDocument>
    {
        private readonly IIdentityModule _identityModule;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IGetItem _getItem;
        private readonly IActionProcessor _actionProcessor;

        public GetPreferenceHandler(IIdentityModule identityModule, ILogonUserInfo logonUserInfo, IGetItem getItem, IActionProcessor actionProcessor)
        {
            _identityModule = identityModule;
            _logonUserInfo = logonUserInfo;
            _getItem = getItem;
            _actionProcessor = actionProcessor;
        }

        public XmlDocument Invoke(GetPreference action)
        {
            // The query filters on identity_id, so the user id has to be translated before the AML
            // is built.
            string identityId = _identityModule.GetIdentityIdByUserId(_logonUserInfo.ArasUserId);

            // Unlike GetPreferenceForWorld, the relationship Item here carries no select or
            // related_expand attribute. The relationship type name is inserted as given.
            string queryString = string.Format(CultureInfo.InvariantCulture, "<Item type='Preference' action='get' select='identity_id'>" +
                "<identity_id>{0}</identity_id>" +
                "<Relationships><Item type='{1}'></Item></Relationships>" +
            "</Item>",
            identityId,
            action.PrefItName);

            XmlDocument queryItem = _actionProcessor.Process(new CreateAndLoadXmlDocument(queryString));

            XmlDocument prefDoc = _getItem.GetItem(queryItem);

            // Faults are not inspected; the response goes back to the caller as is.
            return prefDoc;
        }
    }
}

/*
 * Returns the favorites of one category as a compact JSON array string. It queries Favorite items
 * filtered by the escaped category name; for root or admin users it adds an
 * ownership-or-visibility condition. It then runs the server method Fav_FavoriteItemJsonBuilder on
 * each returned item and keeps only the outputs that parse as JSON objects. A faulted query yields
 * "[]", and individual items that fault or fail to parse are dropped without error.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Security;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GetFavoriteItemsJSONByCategoryHandler : IActionHandler<GetFavoriteItemsJSONByCategory, string>
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IPermissions _permissions;
        private readonly IIdentityModule _identity;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IGetItem _getItem;

        public GetFavoriteItemsJSONByCategoryHandler(
            IActionProcessor actionProcessor,
            IPermissions permissions,
            IIdentityModule identity,
            ILogonUserInfo logonUserInfo,
            IGetItem getItem)
        {
            _actionProcessor = actionProcessor;
            _permissions = permissions;
            _identity = identity;
            _logonUserInfo = logonUserInfo;
            _getItem = getItem;
        }

        public string Invoke(GetFavoriteItemsJSONByCategory action)
        {
            // Extra AML criteria inserted into the Favorite query after the category; an empty
            // string adds no restriction.
            string isFavoriteRequiredCondition;

            // Only root or admin users get the extra condition. A favorite then matches if the
            // user's identity owns it, or if a FavoriteMustViewBy relationship points at any
            // identity in the list from GetIdentityList.
            if (_permissions.CurrentSecurityPermissions.UserHasRootOrAdminIdentity())
            {
                XmlDocument outPermDom = new XmlDocument();
                _permissions.GetIdentityList(null, outPermDom);
                // The Result text of the identity list is used as-is as the value of the
                // condition='in' filter.
                string identityIdList = outPermDom.SelectSingleNode("//Result").InnerText;
                isFavoriteRequiredCondition = string.Format(CultureInfo.InvariantCulture,
                                 "<or>\r\n" +
                                "\t<owned_by_id>{0}</owned_by_id>\r\n" +
                                    "\t<Relationships>\r\n" +
                                    "\t\t<Item type='FavoriteMustViewBy' action='get'>\r\n" +
                                    "\t\t\t<related_id condition='in'>{1}</related_id>\r\n" +
                                    "\t\t</Item>\r\n" +
                                    "\t</Relationships>\r\n" +
                                "</or>",
                                _identity.GetIdentityIdByUserId(_logonUserInfo.ArasUserId),
                                identityIdList);
            }
            else
            {
                isFavoriteRequiredCondition = string.Empty;
            }

            // The category is escaped before it is inserted into the XML.
            XmlDocument favoritesDom = _actionProcessor.Process(new CreateAndLoadXmlDocument($"<Item type=\"Favorite\" action=\"get\"><category>{SecurityElement.Escape(action.FavoriteCategory)}</category>{isFavoriteRequiredCondition}</Item>"));

            XmlDocument favoritesResponse = _getItem.GetItem(favoritesDom);
            // A fault on the whole query returns an empty JSON array instead of throwing.
            if (Soap.HasAnyFault(favoritesResponse))
            {
                return "[]";
            }

            JArray favoritesJson = new JArray();
            XmlNode favoritesResultNode = Soap.GetResultNodeFromResponse(favoritesResponse);
            foreach (XmlElement favorite in favoritesResultNode.SelectNodes("./Item"))
            {
                // Each favorite is copied into a document of its own, so the builder method
                // receives a standalone Item.
                XmlDocument tempFavoriteDom = _actionProcessor.Process(new CreateAndLoadXmlDocument(favorite.OuterXml));
                XmlDocument favoriteJsonResponse = new XmlDocument();
                // The builder's output goes into favoriteJsonResponse. A faulted item is skipped,
                // and the remaining items are still processed.
                _actionProcessor.Process(new ExecuteMethodByName("Fav_FavoriteItemJsonBuilder", tempFavoriteDom, favoriteJsonResponse));
                if (Soap.HasAnyFault(favoriteJsonResponse))
                {
                    continue;
                }

                try
                {
                    // The inner XML of the Result node is parsed as a JSON object. Anything that
                    // is not a JSON object throws JsonReaderException, and that item is dropped.
                    JObject jObject = JObject.Parse(Soap.GetResultNodeFromResponse(favoriteJsonResponse).InnerXml);
                    favoritesJson.Add(jObject);
                }
                catch (JsonReaderException)
                {
                    continue;
                }
            }

            // Formatting.None produces compact JSON such as [{...},{...}], or [] when every item
            // was dropped.
            return favoritesJson.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

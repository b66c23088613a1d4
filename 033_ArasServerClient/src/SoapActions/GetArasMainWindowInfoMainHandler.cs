/*
 * Answers a batched query from the client: the request item's query_type value is parsed into a
 * combination of QueryTypes flags, and each flag that is set triggers one independent lookup. Most
 * lookups produce an XmlDocument, either by building an AML query with CreateAndLoadXmlDocument
 * and running it through IGetItem, or by wrapping a scalar value in a Result element. That
 * document is then handed to AppendElementToResultDocument together with the caller's output
 * document and its SOAP Result node. All work goes through the shared IActionProcessor, and the
 * handler keeps no state beyond its injected services. The flag checks run in a fixed order, which
 * sets the order in which sections are passed on for appending.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.Statistics;
using Aras.Server.LORRELIN;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Client.SoapActions
{
    /// <summary>
    /// Handles GetArasMainWindowInfoMain actions and returns no value. It writes its results into
    /// action.OutDom.
    /// </summary>
    internal sealed class GetArasMainWindowInfoMainHandler : IActionHandler<GetArasMainWindowInfoMain>
    {
        /// <summary>
        /// Dispatches every helper action that Invoke composes: request extraction, document
        /// loading, variable and preference reads, and result appending.
        /// </summary>
        private readonly IActionProcessor _actionProcessor;
        private readonly IStatisticsManager _statisticsManager;
        private readonly ILorrelinLicenseManager _lorrelinLicsenseManager;
        private readonly IServerInfoProvider _serverInfoProvider;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly IPermissions _permissions;
        private readonly IVersionConfig _versionConfig;
        private readonly IGetItem _getItem;

        public GetArasMainWindowInfoMainHandler(
            IGetItem getItem,
            ILogonUserInfo logonUserInfo,
            ILorrelinLicenseManager lorrelinLicsenseManager,
            IVersionConfig versionConfig,
            IServerInfoProvider serverInfoProvider,
            IStatisticsManager statisticsManager,
            IPermissions permissions,
            IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
            _statisticsManager = statisticsManager;
            _lorrelinLicsenseManager = lorrelinLicsenseManager;
            _serverInfoProvider = serverInfoProvider;
            _logonUserInfo = logonUserInfo;
            _permissions = permissions;
            _versionConfig = versionConfig;
            _getItem = getItem;
        }

        public void Invoke(GetArasMainWindowInfoMain action)
        {
            // Sections are added to this caller-supplied output document in place.
            XmlDocument outDoc = action.OutDom;

            // GetNotNullRequestItem pulls the request Item out of the incoming document, and
            // query_type is read as one of its properties.
            XmlElement requestItem = _actionProcessor.Process(new GetNotNullRequestItem(action.InDom));
            string queryTypeString = AmlXml.GetItemProperty(requestItem, "query_type");
            // A missing or empty query_type is rejected before any section is appended.
            if (string.IsNullOrEmpty(queryTypeString))
            {
                throw new ArgumentException(@"Argument 'query_type' should be specified");
            }
            // Enum.Parse ignores case and accepts a comma-separated list of names, whose values
            // are OR-ed together. For example, "getuser, GetLanguage" sets both flags. An unknown
            // name throws ArgumentException.
            QueryTypes queryType = (QueryTypes)Enum.Parse(typeof(QueryTypes), queryTypeString, true);

            // Finds Result under Envelope/Body when those two elements are in the SOAP 1.1
            // envelope namespace or in no namespace; Result itself must be unqualified. If nothing
            // matches, the cast yields null, and that null is what every append call below
            // receives.
            XmlElement outResult = (XmlElement)outDoc.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");

            // Each test masks the parsed value with a single flag, so any mix of sections can be
            // requested and the sections not requested are skipped.
            if ((queryType & QueryTypes.GetIdentityList) == QueryTypes.GetIdentityList)
            {
                XmlDocument outPermDom = new XmlDocument();
                // The permissions service fills a document that it is given instead of returning
                // one, so an empty document is created and passed in.
                _permissions.GetIdentityList(null, outPermDom);
                _actionProcessor.Process(new AppendElementToResultDocument("GetIdentityListResult", outPermDom, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetUser) == QueryTypes.GetUser)
            {
                // Fetches the logged-on user's own User item by id with a fixed column list. It
                // also fetches the related Alias items, limited to name, is_alias and keyed_name
                // of each related item. ArasUserId is concatenated straight into the id attribute.
                string queryString = "<Item type='User' action='get' select='first_name,last_name,login_name,logon_enabled,starting_page,working_directory,picture,keyed_name,default_vault' id='"
                    + _logonUserInfo.ArasUserId
                    + "'>\r\n<Relationships>\r\n<Item type='Alias' action='get' select='related_id(name,is_alias,keyed_name)' />\r\n</Relationships>\r\n</Item>";

                XmlDocument queryItem = _actionProcessor.Process(new CreateAndLoadXmlDocument(queryString));

                // The GetItem response is appended as returned; it is not checked for a fault.
                XmlDocument getUserItemRequest = _getItem.GetItem(queryItem);
                _actionProcessor.Process(new AppendElementToResultDocument("GetUserResult", getUserItemRequest, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetLanguage) == QueryTypes.GetLanguage)
            {
                // Reads every Language item with a fixed column list and no filter.
                string queryString = "<Item type='Language' action='get' select='code,name,suffix,collation,direction,modified_on'/>";

                XmlDocument queryItem = _actionProcessor.Process(new CreateAndLoadXmlDocument(queryString));

                XmlDocument resDom = _getItem.GetItem(queryItem);
                _actionProcessor.Process(new AppendElementToResultDocument("GetLanguageResult", resDom, outDoc, outResult));
            }

            // This is the only section that also requires a root or admin identity. For other
            // users the flag is ignored and no IsFeatureTreeExpiredResult section is produced.
            if ((queryType & QueryTypes.IsFeatureTreeExpired) == QueryTypes.IsFeatureTreeExpired && _permissions.CurrentSecurityPermissions.UserHasRootOrAdminIdentity())
            {
                string licenseString = _actionProcessor.Process(new IsFeatureExpired());
                // The string from IsFeatureExpired is inserted as raw markup, so it must be
                // well-formed XML content for the load to succeed.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + licenseString + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("IsFeatureTreeExpiredResult", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetServerVersion) == QueryTypes.GetServerVersion)
            {
                // Scalar sections all follow one pattern: the value is wrapped as
                // <Result>value</Result>, loaded into its own document and appended.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _serverInfoProvider.GetServerInfo().Version + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("GetServerVersionResult", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetCheckUpdateInfo) == QueryTypes.GetCheckUpdateInfo)
            {
                XmlDocument updateInfoDoc = new XmlDocument();
                // Like GetIdentityList, the version config writes into a document supplied by the
                // caller.
                _versionConfig.GetCheckUpdateInfo(updateInfoDoc);
                _actionProcessor.Process(new AppendElementToResultDocument("GetCheckUpdateInfoResult", updateInfoDoc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetStatistics) == QueryTypes.GetStatistics)
            {
                // GetOrCollectStatistics returns its own document, which is appended directly.
                XmlDocument statistics = _statisticsManager.GetOrCollectStatistics();
                _actionProcessor.Process(new AppendElementToResultDocument("GetStatisticsResult", statistics, outDoc, outResult));
            }

            if ((queryType & QueryTypes.IsLORRELINLicenseOk) == QueryTypes.IsLORRELINLicenseOk)
            {
                // bool.ToString gives True or False, so this section holds <Result>True</Result>
                // or <Result>False</Result>. Its element name has no Result suffix, unlike the
                // earlier sections.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _lorrelinLicsenseManager.GetLicenseInfo().IsValid.ToString() + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("IsLORRELINLicenseOk", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetMessageCheckInterval) == QueryTypes.GetMessageCheckInterval)
            {
                // string.Empty is passed as the final fallback, so a variable with neither value
                // nor default_value yields <Result></Result>.
                string varValue = _actionProcessor.Process(new GetVariable("MessageCheckInterval", string.Empty));
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + varValue + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("MessageCheckInterval", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.CoreGlobalLayoutPreference) == QueryTypes.CoreGlobalLayoutPreference)
            {
                // GetPreference returns the raw Preference response for the user's identity with
                // its Core_GlobalLayout relationships. The response is appended without being
                // unwrapped.
                XmlDocument preference = _actionProcessor.Process(new GetPreference("Core_GlobalLayout"));
                _actionProcessor.Process(new AppendElementToResultDocument("Core_GlobalLayout", preference, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetLorrelinPreference) == QueryTypes.GetLorrelinPreference)
            {
                XmlDocument preferenceDoc = _actionProcessor.Process(new GetPreference("LORRELIN_Preferences"));
                _actionProcessor.Process(new AppendElementToResultDocument("LORRELIN_Preferences", preferenceDoc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetMetadataInfoDates) == QueryTypes.GetMetadataInfoDates)
            {
                // SetMetadataDates writes into the output document itself instead of returning a
                // document to append.
                _actionProcessor.Process(new SetMetadataDates(outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetSearchCountModeExceptions) == QueryTypes.GetSearchCountModeExceptions)
            {
                // Reads the World identity's preference and collects the text of every related_id
                // node in the response. The XPath starts with //, so it searches the whole
                // document.
                var relatedIds = _actionProcessor.Process(new GetPreferenceForWorld("Core_SearchCountModeException", "related_id")).SelectNodes("//Item/related_id");

                List<string> exceptionsList = [];
                for (int i = 0; i < relatedIds.Count; i++)
                {
                    exceptionsList.Add(relatedIds[i].InnerText);
                }

                // Ids are joined with commas: ids A and B give <Result>A,B</Result>, and no ids
                // give an empty Result element.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + string.Join(",", exceptionsList) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("Core_SearchCountModeException", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetSearchCountMode) == QueryTypes.GetSearchCountMode)
            {
                // The variable name contains spaces and is matched exactly as written.
                string searchCountModeValue = _actionProcessor.Process(new GetVariable("Search Count Mode", string.Empty));
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + searchCountModeValue + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("SearchCountMode", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetFavoriteItemTypes) == QueryTypes.GetFavoriteItemTypes)
            {
                // GetFavoriteItemsJSONByCategory returns a compact JSON array string, or "[]" when
                // the favorites query faults. That JSON is placed as text inside Result.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _actionProcessor.Process(new GetFavoriteItemsJSONByCategory("ItemType")) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("FavoriteItemTypes", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetFavoriteSearches) == QueryTypes.GetFavoriteSearches)
            {
                // The favorite sections differ only in the category string passed in and the
                // element name used for appending.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _actionProcessor.Process(new GetFavoriteItemsJSONByCategory("Search")) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("FavoriteSearches", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetFavoriteGridLayouts) == QueryTypes.GetFavoriteGridLayouts)
            {
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _actionProcessor.Process(new GetFavoriteItemsJSONByCategory("Grid Layout")) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("FavoriteGridLayouts", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetFavoriteItems) == QueryTypes.GetFavoriteItems)
            {
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _actionProcessor.Process(new GetFavoriteItemsJSONByCategory("Item")) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("FavoriteItems", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetSearchGridEnabledEditing) == QueryTypes.GetSearchGridEnabledEditing)
            {
                // Uses the same World-preference extraction as the count-mode exceptions, but with
                // the CoreSearchGridEnabledEditing relationship type.
                var gridEnabledEditingIds = _actionProcessor.Process(new GetPreferenceForWorld("CoreSearchGridEnabledEditing", "related_id")).SelectNodes("//Item/related_id");

                List<string> gridEnabledEditing = [];
                for (int i = 0; i < gridEnabledEditingIds.Count; i++)
                {
                    gridEnabledEditing.Add(gridEnabledEditingIds[i].InnerText);
                }

                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + string.Join(",", gridEnabledEditing) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("CoreSearchGridEnabledEditing", doc, outDoc, outResult));
            }

            if ((queryType & QueryTypes.GetThemeColors) == QueryTypes.GetThemeColors)
            {
                // GetThemeColors returns a JSON object that holds only the colors that are set, or
                // {} when none are set.
                XmlDocument doc = _actionProcessor.Process(new CreateAndLoadXmlDocument("<Result>" + _actionProcessor.Process(new GetThemeColors()) + "</Result>"));
                _actionProcessor.Process(new AppendElementToResultDocument("ThemeColors", doc, outDoc, outResult));
            }
        }
    }
}

/*
 * Renders one page of an item's relationships as an HTML table, written as a series of CDATA
 * sections in the output's result element. It reads itemID, type and relTypeID from the request,
 * loads the relationship type from cache, and queries PROPERTY for the visible columns of the
 * relationship and, when there is a related side, of the related type too. It then fetches the
 * relationships through a get call, attaches related items, and writes one row per relationship,
 * formatting each cell by its property's data type. Get faults replace the whole output.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Autofac;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;
using Aras.Server.Client.Abstractions.Internal;
using I18NSessionContext = Aras.IOM.I18NSessionContext;
using Innovator = Aras.IOM.Innovator;
using IServerConnection = Aras.IOM.IServerConnection;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class PopulateRelationshipsTableHandler : IActionHandler<PopulateRelationshipsTable>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheList _cacheList;
        private readonly ICacheRelationshipType _cacheRelationshipType;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;
        private readonly IServerConnection _iomConnection;
        private readonly ILogonUserInfo _logonUserInfo;
        private readonly ISessionI18nProvider _sessionI18NProvider;

        public PopulateRelationshipsTableHandler(ICacheItemType cacheItemType, ICacheList cacheList, ICacheRelationshipType cacheRelationshipType, IDatabase database, IErrorLookup errorLookup, IGetItem getItem, IServerConnection iomConnection, ILogonUserInfo logonUserInfo, ISessionI18nProvider sessionI18NProvider)
        {
            _cacheItemType = cacheItemType;
            _cacheList = cacheList;
            _cacheRelationshipType = cacheRelationshipType;
            _database = database;
            _errorLookup = errorLookup;
            _getItem = getItem;
            _iomConnection = iomConnection;
            _logonUserInfo = logonUserInfo;
            _sessionI18NProvider = sessionI18NProvider;
        }

        public void Invoke(PopulateRelationshipsTable action)
        {
            XmlDocument outDom = action.OutDom;
            // Only the first table element anywhere in the request is read; its itemID, type and
            // relTypeID children are all required below.
            XmlNode tableNode = action.InDom.SelectSingleNode("//table");

            string itemId = BaseXml.GetNodeElement(tableNode, "itemID");
            string itemType = BaseXml.GetNodeElement(tableNode, "type");
            string relTypeId = BaseXml.GetNodeElement(tableNode, "relTypeID");
            
            // If any of the three parameters is null or empty, the call ends with a localized
            // general server fault and writes no table at all.
            if (string.IsNullOrEmpty(itemType) || string.IsNullOrEmpty(itemId) ||
                string.IsNullOrEmpty(relTypeId))
            {
                string errorMessage = _errorLookup.Lookup("PopulateRelationshipsTables_WrongParameters");
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorMessage);
                return;
            }

            // RelationshipId and RelatedId become the source_id filters of the property query
            // below. RelationshipLTableName is the table name derived from the relationship type's
            // instance data and is sent as relationship_type in the related-item get.
            var relationshipTypeInfo = _cacheRelationshipType.GetRelTypeInfo(CriteriaForRelationshipType.Id, relTypeId);
            string RelationshipID = relationshipTypeInfo.RelationshipId;
            string RelationshipType = relationshipTypeInfo.Name;
            string RelationshipLTableName = _database.InnDatabase.GetTableName(relationshipTypeInfo.InstanceData);
            string RelatedItemID = relationshipTypeInfo.RelatedId;
            string RelatedItemType = relationshipTypeInfo.RelatedItemTypeName;
            string GridView = relationshipTypeInfo.GridView;

            // A non-empty RelatedId switches on the related mode: a leading lock-icon column, a
            // second property set read from the related item, and a separate get for the related
            // items.
            bool isRelated = RelatedItemID.Length > 0;

            // With no grid view configured, "left" is assumed, which gives the relationship's own
            // properties priority 3 below.
            if (string.IsNullOrEmpty(GridView))
            {
                GridView = "left";
            }

            XmlNode resultItems = Soap.MakeBordersImplementation(outDom);
            resultItems.AppendChild(outDom.CreateCDataSection("<table border='1' cellspacing='0' fwidth='800px'>"));

            // Matches CRLF, LFCR, a lone LF or a lone CR, so each kind of line break is replaced
            // once and not twice.
            var newLineRegex = new Regex("\\r\\n|\\n\\r|\\n|\\r", (RegexOptions.IgnoreCase | RegexOptions.ECMAScript));

            // Related properties always get priority 2, and the query orders by priority
            // ascending. "intermix" gives own properties 2 as well, so both sets interleave by
            // sort order and then name. "left" gives 3, so related columns come first. Any other
            // value gives 1, so own columns come first. Priority only affects the related-mode
            // query.
            string strNewPriority;
            if (string.Equals(GridView, "intermix", StringComparison.Ordinal))
            {
                strNewPriority = "2";
            }
            else if (string.Equals(GridView, "left", StringComparison.Ordinal))
            {
                strNewPriority = "3";
            }
            else
            {
                strNewPriority = "1";
            }

            // iColIndex is both the next key for rsPropColsInfo and, after the header loop, the
            // total column count. In related mode it starts at 1 because column 0 is the icon
            // column.
            int iColIndex = 0;
            InnovatorDatabase innovator_database = _database.InnDatabase;
            var sb = new StringBuilder();
            var sessionI18NContext = _sessionI18NProvider.GetSessionI18nContext();
            // Builds the label expression: the session-language label column with a fallback to
            // the default-language label. The queries wrap it once more with name, so a property
            // with neither label shows its name.
            string strSQLGetProperties = string.Format(CultureInfo.InvariantCulture, "IsNull({0}, {1})",
                innovator_database.QuoteName(I18NHelperStatic.GetRealColumnNm("label", sessionI18NContext)),
                innovator_database.QuoteName(I18NHelperStatic.GetDefaultColumnNm("label", sessionI18NContext)));

            // Shared parameters for both property queries. Missing column_width becomes "120",
            // missing sort_order becomes 1000000 so unordered properties sort last, and a null
            // is_hidden2 counts as "0", meaning visible.
            var rsConnectionParams = new InnovatorDBCommandParameterCollection();
            rsConnectionParams.Add("@relship_it_id", InnovatorDataType.Id, RelationshipID);
            rsConnectionParams.Add("@str_zero", InnovatorDataType.String, "0");
            rsConnectionParams.Add("@str_one", InnovatorDataType.String, "1");
            rsConnectionParams.Add("@str_120", InnovatorDataType.String, "120");
            rsConnectionParams.Add("@int_1000000", InnovatorDataType.Integer, 1000000);
            rsConnectionParams.Add("@str_whitespace", InnovatorDataType.String, " ");
            rsConnectionParams.Add("@priority", InnovatorDataType.Integer, strNewPriority);
            string sqlGetProperties;
            // Each half of the UNION tags its rows with is_related "0" for the relationship's own
            // properties or "1" for the related type's, and the header loop reads this tag as the
            // column's kind.
            if (isRelated)
            {
                iColIndex++;
                rsConnectionParams.Add("@related_it_id", InnovatorDataType.Id, RelatedItemID);
                rsConnectionParams.Add("@int_two", InnovatorDataType.Integer, 2);

                sqlGetProperties = " SELECT * FROM ("
                        + "   SELECT name, id, " + innovator_database.sqlNull() + "(" + strSQLGetProperties + ",name) label,"
                        + "     @str_zero is_related, " + innovator_database.sqlNull() + "(column_width,@str_120) column_width,"
                        + "     " + innovator_database.sqlNull() + "(data_type,@str_whitespace) d_type, " + innovator_database.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2,"
                        + "     " + innovator_database.sqlNull() + "(sort_order,@int_1000000) s_order, @priority priority,"
                        + "     pattern"
                    + "   FROM " + innovator_database.GetTableName("PROPERTY")
                    + "   WHERE source_id=@relship_it_id"
                    + "   UNION"
                    + "   SELECT name, id, " + innovator_database.sqlNull() + "(" + strSQLGetProperties + ",name) label,"
                        + "     @str_one is_related, " + innovator_database.sqlNull() + "(column_width,@str_120) column_width,"
                        + "     " + innovator_database.sqlNull() + "(data_type,@str_whitespace) d_type, " + innovator_database.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2,"
                        + "     " + innovator_database.sqlNull() + "(sort_order,@int_1000000) s_order, @int_two priority,"
                        + "     pattern"
                    + "   FROM " + innovator_database.GetTableName("PROPERTY")
                    + "   WHERE source_id=@related_it_id"
                    + ") tmp"
                    + "  WHERE " + innovator_database.sqlNull() + "(is_hidden2,@str_zero)=@str_zero"
                    + "  ORDER BY priority, s_order, name";
            }
            else
            {
                // Same projection as the related query, but only over the relationship's own
                // properties and without a priority column, ordered by sort order and then name.
                sqlGetProperties = " SELECT * FROM ("
                        + "   SELECT name, id, " + innovator_database.sqlNull() + "(" + strSQLGetProperties + ",name) label,"
                        + "     @str_zero is_related, " + innovator_database.sqlNull() + "(column_width,@str_120) column_width,"
                        + "     " + innovator_database.sqlNull() + "(data_type,@str_whitespace) d_type, " + innovator_database.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2,"
                        + "     " + innovator_database.sqlNull() + "(sort_order,@int_1000000) s_order, pattern"
                    + "   from " + innovator_database.GetTableName("Property")
                    + "   WHERE source_id=@relship_it_id"
                    + ") tmp"
                    + "  WHERE " + innovator_database.sqlNull() + "(is_hidden2,@str_zero)=@str_zero"
                    + "  ORDER BY s_order, name";
            }

            IInnovatorDataSet dsGetProperties = innovator_database.ExecuteSelectCommand(sqlGetProperties, rsConnectionParams);

            sb.Remove(0, sb.Length);
            // The empty first header cell sits above the lock-icon column in related mode.
            if (isRelated)
            {
                sb.Append("<tr><th>&nbsp;</th>");
            }
            else
            {
                sb.Append("<tr>");
            }
            // Maps column index to a string array: [0] name, [1] id, [2] kind "R" (read from the
            // related item) or "D" (read from the relationship), [3] data type, [4] data source,
            // [5] item type name, [6] item table name, [7] pattern. The row loop reads the cells
            // by these positions.
            Hashtable rsPropColsInfo = new Hashtable();
            // Null d_type, d_source and pattern become empty strings, and the type is trimmed so
            // the comparison with "item" matches exactly.
            while (!dsGetProperties.Eof)
            {
                string prpName = dsGetProperties.GetValue<string>("name");
                string prpId = dsGetProperties.GetValue<string>("id");
                string prpType = (dsGetProperties.GetValue<string>("d_type") ?? string.Empty).Trim();
                string prpDataSource = (dsGetProperties.GetValue<string>("d_source") ?? string.Empty).Trim();
                string prpItemType = string.Empty;
                string prpTableName = string.Empty;
                string prpLabel = dsGetProperties.GetValue<string>("label");
                 
                string prpColumnWidth = dsGetProperties["column_width"]?.ToString();
                string prpPattern = dsGetProperties.GetValue<string>("pattern") ?? string.Empty;
                string kind = String.Equals(dsGetProperties["is_related"]?.ToString(), "1", StringComparison.Ordinal) ? "R" : "D";
                // For an item-typed property the data source is an item type id. Its name and
                // table are resolved here, and a non-empty table name later marks the column as an
                // item reference whose cells show keyed_name.
                if (string.Equals(prpType, "item", StringComparison.Ordinal) && !string.IsNullOrEmpty(prpDataSource))
                {
                    var itemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Id, prpDataSource);
                    prpItemType = itemTypeInfo.Name;
                    prpTableName = _database.InnDatabase.GetTableName(itemTypeInfo.InstanceData);
                }
                // Keys come from iColIndex, which increments once per row, so Hashtable.Add never
                // sees a duplicate key.
                rsPropColsInfo.Add(iColIndex, new string[] { prpName, prpId, kind, prpType, prpDataSource, prpItemType, prpTableName, prpPattern });

                sb.Append("<th width='");
                sb.Append(prpColumnWidth);
                sb.Append("'>");
                sb.Append(prpLabel);
                sb.Append("</th>");

                iColIndex++;
                dsGetProperties.MoveNext();
            }
            sb.Append("</tr>");
            resultItems.AppendChild(outDom.CreateCDataSection(sb.ToString()));
            sb.Remove(0, sb.Length);

            // Only overflow is caught: a value beyond Int32 range, such as "9999999999", becomes
            // int.MaxValue. Other conversion failures are not handled here.
            long pagesize;
            try
            {
                pagesize = Conversions.ToInteger(BaseXml.GetNodeElement(tableNode, "pagesize"));
            }
            catch (OverflowException)
            {
                pagesize = int.MaxValue;
            }

            long page;
            try
            {
                page = Conversions.ToInteger(BaseXml.GetNodeElement(tableNode, "page"));
            }
            catch (OverflowException)
            {
                page = int.MaxValue;
            }

            // getItemDom holds the relationships request and is reused later for the related-items
            // request; resultDom and relatedDom receive the two responses.
            XmlDocument getItemDom = BaseXml.CreateNewXMLDocument();
            XmlDocument resultDom = BaseXml.CreateNewXMLDocument();
            XmlDocument relatedDom = BaseXml.CreateNewXMLDocument();
            // Builds <Item type=itemType id=itemId action='get'
            // relas_only='1'><Relationships><Item type=RelationshipType related_expand='0'
            // pagesize page/></Relationships></Item>, so paging applies to the relationships.
            getItemDom.LoadXml("<Item />");
            XmlElement getItemRoot = getItemDom.DocumentElement;
            getItemRoot.SetAttribute("type", itemType);
            getItemRoot.SetAttribute("id", itemId);
            getItemRoot.SetAttribute("action", "get");
            getItemRoot.SetAttribute("relas_only", "1");
            XmlNode getItemRelationships = getItemRoot.AppendChild(getItemDom.CreateElement("Relationships"));
            XmlElement getItemRelItem = (XmlElement)getItemRelationships.AppendChild(getItemDom.CreateElement("Item"));
            getItemRelItem.SetAttribute("type", RelationshipType);
            getItemRelItem.SetAttribute("related_expand", "0");
            getItemRelItem.SetAttribute("pagesize", pagesize.ToString(CultureInfo.InvariantCulture));
            getItemRelItem.SetAttribute("page", page.ToString(CultureInfo.InvariantCulture));

            resultDom.LoadXml("<Empty />");
            _getItem.GetItem(getItemDom, resultDom);

            // On a non-zero fault the result document is copied over outDom, replacing the header
            // CDATA already written, and no rows are produced.
            if (Soap.HasNonZeroFault(resultDom))
            {
                BaseXml.CopyXmlDocument(outDom, resultDom);
                return;
            }

            // Envelope and Body are accepted both in the SOAP 1.1 envelope namespace and without a
            // namespace; only Result/Item elements of the relationship type are taken.
            XmlNodeList relNodes = resultDom.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                        "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                                                        "/Result/Item[@type='" + RelationshipType + "']");

            // The IOM Innovator object serves here only to obtain the session i18n context used
            // for the number and date conversions below.
            var arasAuth = new Innovator(_iomConnection);
            I18NSessionContext innovator_i18n = arasAuth.getI18NSessionContext();

            //if is related, load the related items
            if (isRelated && relNodes.Count > 0)
            {
                // A single get fetches every item of the related type tied to itemId through the
                // relationship table, instead of one call per relationship.
                getItemDom.LoadXml("<Item />");
                XmlElement relatedGetItem = getItemDom.DocumentElement;
                relatedGetItem.SetAttribute("type", RelatedItemType);
                relatedGetItem.SetAttribute("action", "get");
                relatedGetItem.SetAttribute("source_id", itemId);
                relatedGetItem.SetAttribute("relationship_type", RelationshipLTableName);
                relatedDom.LoadXml("<Empty />");
                _getItem.GetItem(getItemDom, relatedDom);

                XmlElement curRelNode;
                // Each relationship's related_id id text is replaced by the matching related Item
                // element, so the row loop can find it as related_id/Item.
                foreach (XmlElement curRelNodeLoopVariable in relNodes)
                {
                    curRelNode = curRelNodeLoopVariable;
                    string curRelID = BaseXml.GetNodeElement(curRelNode, "related_id");
                    // A relationship with an empty related_id, or with no matching related item,
                    // keeps its plain related_id and later gets a null relatedNode.
                    if (!String.IsNullOrEmpty(curRelID))
                    {
                        XmlElement curRelatedItem = (XmlElement)relatedDom.SelectSingleNode("//Result/Item[@type='" + RelatedItemType + "' and @id='" + curRelID + "']"); 
                        if (curRelatedItem != null)
                        {
                            // Clearing related_id to empty text first leaves the appended Item as
                            // its only content.
                            XmlItem.SetItemProperty(curRelNode, "related_id", string.Empty);
                            curRelNode.SelectSingleNode("related_id").AppendChild(curRelNode.OwnerDocument.ImportNode(curRelatedItem, true));
                        }
                    }
                }
            }

            XmlElement relNode;
            XmlElement relatedNode;
            foreach (XmlElement relNodeLoopVariable in relNodes)
            {
                relNode = relNodeLoopVariable;
                int iPropIndex = 0;
                // relatedNode is null outside related mode or when no related item was attached,
                // and "R" cells then show an empty value.
                relatedNode = (XmlElement)relNode.SelectSingleNode("related_id/Item");
                if (isRelated)
                {
                    string strIco;
                    // Picks the lock icon. A missing related item shows NullRelated, an unlocked
                    // item leaves the cell blank, a lock holder equal to the logged-on user
                    // (binary comparison) shows LockedByMe, and any other holder shows
                    // LockedByOthers.
                    if (relatedNode == null)
                    {
                        strIco = "../images/NullRelated.svg";
                    }
                    else
                    {
                        strIco = BaseXml.GetNodeElement(relatedNode, "locked_by_id");
                        if (string.IsNullOrEmpty(strIco))
                        {
                            strIco = string.Empty;
                        }
                        else if (Operators.CompareString(strIco, _logonUserInfo.ArasUserId, false) == 0)
                        {
                            strIco = "../images/LockedByMe.svg";
                        }
                        else
                        {
                            strIco = "../images/LockedByOthers.svg";
                        }
                    }

                    sb.Append("<tr>");
                    sb.Append("\r\n");
                    sb.Append("<td>");
                    if (string.IsNullOrEmpty(strIco))
                    {
                        sb.Append("&nbsp;");
                    }
                    else
                    {
                        sb.Append("<img src='");
                        // Single quotes are replaced so the path cannot end the single-quoted src
                        // attribute early.
                        sb.Append(strIco.Replace("'", "&quot;", StringComparison.Ordinal));
                        sb.Append("' />");
                    }
                    sb.Append("</td>");
                    sb.Append("\r\n");

                    // After the icon cell, iPropIndex is 1, which lines up with the rsPropColsInfo
                    // keys that start at 1 in related mode.
                    iPropIndex++;
                }
                else
                {
                    sb.Append("<tr>");
                }

                // With no visible properties, a row holds only the icon cell in related mode, or
                // nothing at all otherwise.
                if (rsPropColsInfo.Count > 0)
                {
                    // The shared parameter collection is cleared and reused with a single @id
                    // parameter at index 0. Its value is reset for every cell and read only by the
                    // list keyed_name lookup below.
                    rsConnectionParams.Clear();
                    rsConnectionParams.Add("@id", InnovatorDataType.Id, string.Empty);
                    // Runs from iPropIndex through iColIndex - 1 inclusive, which covers every
                    // key. For example, in related mode with 3 properties, iColIndex is 4 and the
                    // cells are 1, 2 and 3.
                    while (iPropIndex <= iColIndex - 1)
                    {
                        string[] propInfo = (string[])rsPropColsInfo[iPropIndex];
                        string strPropName = propInfo[0];
                        InnovatorDataType propType = DataTypesConverter.StringToInnDataTypes(propInfo[3]);
                        string strValueListName = propInfo[4];
                        string strPropItemTable = propInfo[6];
                        string strPropPattern = propInfo[7];
                        // "R" columns read from the related item and "D" columns read from the
                        // relationship; a null node yields an empty value.
                        XmlElement curNode = string.Equals(propInfo[2], "R", StringComparison.Ordinal) ? relatedNode : relNode;
                        string strValue = curNode == null ? string.Empty : BaseXml.GetNodeElement(curNode, strPropName);
                        string strDispValue = strValue;
                        rsConnectionParams[0].Value = strValue;

                        // strValue can only be non-empty when curNode is non-null, so curNode is
                        // never null inside this branch.
                        if (propType == InnovatorDataType.Id && !string.IsNullOrEmpty(strValue))
                        {
                            XmlElement propItem = (XmlElement)curNode.SelectSingleNode(strPropName);
                            //It is property item
                            if (!string.IsNullOrEmpty(strPropItemTable))
                            {
                                if (propItem != null)
                                {
                                    strDispValue = propItem.GetAttribute("keyed_name");
                                }
                                if (string.IsNullOrEmpty(strDispValue))
                                {
                                    strDispValue = strValue;
                                }
                                // When the rows are themselves Property items, an item-valued cell
                                // whose row data_type is a list kind, sequence or color gets its
                                // keyed_name by id. The LIST table is used by default, SEQUENCE
                                // for sequence, and PROPERTY for color. For example, data_type
                                // "sequence" queries SEQUENCE; a missing row leaves the value as
                                // is, and a null keyed_name falls back to the raw value.
                                if (string.Equals(RelationshipType, "Property", StringComparison.Ordinal))
                                {
                                    InnovatorDataType valPrpPropertyType = DataTypesConverter.StringToInnDataTypes(BaseXml.GetNodeElement(relNode, "data_type"));
                                    switch (valPrpPropertyType)
                                    {
                                        case InnovatorDataType.List:
                                        case InnovatorDataType.FilterList:
                                        case InnovatorDataType.ColorList:
                                        case InnovatorDataType.Sequence:
                                        case InnovatorDataType.Color:
                                            string tableName = _database.InnDatabase.GetTableName("LIST");
                                            if (valPrpPropertyType == InnovatorDataType.Sequence)
                                            {
                                                tableName = _database.InnDatabase.GetTableName("SEQUENCE");
                                            }
                                            else if (valPrpPropertyType == InnovatorDataType.Color)
                                            {
                                                tableName = _database.InnDatabase.GetTableName("PROPERTY");
                                            }

                                            sqlGetProperties = " SELECT keyed_name FROM " + tableName + " WHERE id=@id";
                                            IInnovatorDataSet listRS = innovator_database.ExecuteSelectCommand(sqlGetProperties, rsConnectionParams);
                                            if (!listRS.Eof)
                                            {
                                                strDispValue = listRS.GetValue<string>(0) ?? strValue;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        else if (propType == InnovatorDataType.List)
                        {
                            // Scans every list value without stopping, so the last value that
                            // matches binary-wise supplies the label; with no match, the raw value
                            // is shown.
                            ListInfo currListInfo = _cacheList.GetList(strValueListName, CriteriaType.Id);
                            ListInfo.value currValue = null;
                            for (int i = 0; i < currListInfo.ValueArr.Length; i++)
                            {
                                if (Operators.CompareString(currListInfo.ValueArr[i].Value, strValue, false) == 0)
                                {
                                    currValue = currListInfo.ValueArr[i];
                                }
                            }
                            if (currValue is not null)
                            {
                                strDispValue = currValue.Label;
                            }
                        }
                        else if (propType == InnovatorDataType.Boolean)
                        {
                            // Only "1" gives a checked box; "0", an empty string or anything else
                            // gives an unchecked one. The markup is later exempt from HTML
                            // encoding.
                            strDispValue = string.Equals(strValue, "1", StringComparison.Ordinal) ? "<input type='checkbox' disabled checked />" : "<input type='checkbox' disabled />";
                        }
                        else if (propType == InnovatorDataType.Decimal || propType == InnovatorDataType.Float)
                        {
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // Converts the stored neutral number into the session's display
                                // format, e.g. a decimal separator by locale, using the property's
                                // data type name.
                                strDispValue = innovator_i18n.ConvertFromNeutral(strValue, DataTypesConverter.InnDataTypesToString(propType), null);
                            }
                        }
                        else if (propType == InnovatorDataType.Image)
                        {
                            if (!string.IsNullOrEmpty(strDispValue))
                            {
                                // The value is HTML-encoded into the src attribute here, and image
                                // cells are skipped by the encoding step below so this markup
                                // stays intact.
                                strDispValue = "<img src='" + WebUtility.HtmlEncode(strDispValue) + "' />";
                            }
                        }
                        else if (propType == InnovatorDataType.Date)
                        {
                            if (!string.IsNullOrEmpty(strValue))
                            {
                                // The property's pattern column is mapped to a UI date pattern
                                // before converting the neutral date.
                                strDispValue = innovator_i18n.ConvertFromNeutral(strValue, "date", innovator_i18n.GetUIDatePattern(strPropPattern));
                            }
                        }

                        // Both strings must be non-null before Regex.Replace, which throws on null
                        // input.
                        if (strValue == null)
                        {
                            strValue = string.Empty;
                        }
                        if (strDispValue == null)
                        {
                            strDispValue = string.Empty;
                        }
                        strValue = newLineRegex.Replace(strValue, "\\n");
                        // Each line break becomes the two characters backslash and n, so "a\r\nb"
                        // is written as the text a\nb and the cell holds no real line break.
                        strDispValue = newLineRegex.Replace(strDispValue, "\\n");
                        // Every other type is HTML-encoded here; booleans and images are exempt
                        // because they already hold generated markup.
                        if (propType != InnovatorDataType.Boolean && propType != InnovatorDataType.Image)
                        {
                            strDispValue = WebUtility.HtmlEncode(strDispValue);
                        }
                        // An empty cell gets &nbsp; so the table still draws it.
                        if (string.IsNullOrEmpty(strDispValue))
                        {
                            strDispValue = "&nbsp;";
                        }
                        sb.Append("<td>");
                        sb.Append(strDispValue);
                        sb.Append("</td>");

                        iPropIndex++;
                    }
                }

                // Each row is flushed as its own CDATA section, and the builder is emptied for the
                // next row.
                sb.Append("</tr>");
                resultItems.AppendChild(outDom.CreateCDataSection(sb.ToString()));
                sb.Remove(0, sb.Length);
            }

            // Closes the table opened before the header. With no relationships, the table holds
            // only the header row.
            resultItems.AppendChild(outDom.CreateCDataSection("</table><br />"));
        }
    }
}

/*
 * Builds the relationship grid definition for a relationship type given by the request item's
 * relationshiptype attribute. The output is a `table` XML element plus a `Script` element of
 * JavaScript variable assignments, both appended under the SOAP borders element. Column properties
 * come from one Property-table query. When the relationship type has a related type, the query
 * unions the relationship's properties with the related type's, and an extra leading 24-pixel
 * column comes first. Each result row adds a header cell, a column definition, a propsArr entry, a
 * background color and an empty-row delimiter slot. List-typed properties also add a numbered
 * `list` element.
 */
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Client.SoapActions;

/// <summary>
/// Defines a real implementation of an action that gets information about relationships of specified type
/// and prepares Xml-document to send it to client.
/// Server action methods (e.g. 'GetAdminInfo') are designed as SOAP-actions.
/// </summary>
internal sealed class GenerateRelationshipsTableHandler : IActionHandler<GenerateRelationshipsTable>
{
    #region Fields

    private readonly ICacheItemType _cacheItemType;
    private readonly ICacheList _cacheList;
    private readonly ICacheRelationshipType _cacheRelationshipType;
    private readonly IDatabase _database;
    private readonly IErrorLookup _errorLookup;

    #endregion

    #region Properties

    #endregion

    #region Constructors

    public GenerateRelationshipsTableHandler(
        ICacheItemType cacheItemType,
        ICacheList cacheList,
        ICacheRelationshipType cacheRelationshipType,
        IDatabase database,
        IErrorLookup errorLookup)
    {
        _cacheItemType = cacheItemType;
        _cacheList = cacheList;
        _cacheRelationshipType = cacheRelationshipType;
        _database = database;
        _errorLookup = errorLookup;
    }
    #endregion

    #region Methods

    public void Invoke(GenerateRelationshipsTable action)
    {
        var OutDom = action.OutDom;

        //IDs of the relationship type and an item
        var RequestItmElm = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);

        // A missing or empty attribute produces a SOAP fault and returns before the borders
        // element is created.
        string relShipTypeId = RequestItmElm.GetAttribute("relationshiptype");
        if (string.IsNullOrEmpty(relShipTypeId))
        {
            string errorLocale = _errorLookup.Lookup("GenerateRelationshipsTabbar_InternalError");
            Soap.SetErrorMessage(OutDom, FaultCodes.Aras_GeneralServerFault, errorLocale, "GetItemGrid: GenerateRelationshipsTable: Wrong input parameters");
            return;
        }

        // Created before any query runs, so a later exception leaves the borders element already
        // in OutDom.
        XmlElement borders = Soap.MakeBordersImplementation(OutDom);
        var doc = BaseXml.CreateNewXMLDocument();

        //DOM parsing from xml
        doc.LoadXml("<table delim='|' editable='true' font='Dialog-9' link_func='onLink' draw_grid='true' column_draggable='true' enableHtml='false' bgInvert='true' onXMLLoaded='onXmlLoaded'  enterAsTab='false' thinBorder='true'" +
" onDoubleClick='onGridDoubleClick' onStart='onGridLoad' onEditCell='onGridCellEdit'  onMenuInit='onPopupMenuInit' onMenuClick='onPopupMenuClick' onKeyPressed='onGridKeyPressed' multiselect='true' onClick='onGridRowSelect'> <thead /><columns/><list id='0'><listitem value='' label=''/></list><list id='1'><listitem value='' label=''/></list>" +
"<menu><menuitem label='View item'/><menuitem label='View relationship'/><menuitem label='View file'/><menuitem label='-'/><menuitem label='Add new'/><menuitem label='Add existing'/><menuitem label='Delete'/><menuitem label='-'/><menuitem label='Lock'/><menuitem label='Unlock'/><menuitem label='-'/><menuitem label='Check Out'/><menuitem label='Check In'/></menu>" +
"</table>");

        // The template already holds lists with ids 0 and 1, each containing only an empty
        // listitem. Generated combo lists therefore start at id 2, and COMBO:0 means an empty
        // dropdown.
        XmlElement table = doc.DocumentElement;
        XmlNode thead = doc.SelectSingleNode("/table/thead");
        XmlNode columns = doc.SelectSingleNode("/table/columns");

        // Header cell template reused for every column: its text is reset before each clone is
        // appended.
        var headCell = doc.CreateElement("th");
        var genColumn = doc.CreateElement("column");

        headCell.SetAttribute("align", "c");

        //IT And RT manipulation
        RelationshipTypeInfo relType = _cacheRelationshipType.GetRelTypeInfo(CriteriaForRelationshipType.Id, relShipTypeId);

        string hasRelshipView;
        string relTypeRelId = relType.RelationshipId;
        string relTypeRelatedId = relType.RelatedId;
        string relTypeParentItemTypeName = relType.ParentItemTypeName;
        string IS_DEPENDENT_Js;

        if (!string.IsNullOrEmpty(relTypeRelatedId))
        {
            // Only looked up when a related id exists; otherwise both the JavaScript item type
            // name and RELATED_IS_DEPENDENT fall back to empty/false.
            IS_DEPENDENT_Js = _cacheItemType.GetItemType(CriteriaType.Name, relTypeParentItemTypeName).IsDependent ? "true" : "false";
        }
        else
        {
            relTypeRelatedId = string.Empty;
            relTypeParentItemTypeName = string.Empty;
            IS_DEPENDENT_Js = "false";
        }

        // Grid view layout falls back to "left" when the relationship type has none set.
        hasRelshipView = relType.GridView;

        if (string.IsNullOrEmpty(hasRelshipView))
        {
            hasRelshipView = "left";
        }

        //Access JS vars which are declared in client (Client_source\scripts\dhtml\gridLib.js) 
        string JSstring = "var RELATED_IT_NAME = '" + relTypeParentItemTypeName + "';\r\n" +
                        "var RELATED_IS_DEPENDENT = " + IS_DEPENDENT_Js + ";\r\n";

        int index = 0;
        int comboCounter = 2;

        string priorCellValueSql;//value of sql statement 'priorCell'
        // Sets the prior1 value of relationship properties. Related properties always get 2, and
        // the query orders by prior1, then sort order, then name. With "left" (3) related columns
        // come first, with "intermix" (2) both sets interleave by sort order, and any other value
        // (1) puts relationship columns first.
        if (string.Equals(hasRelshipView, "intermix", StringComparison.Ordinal))
		{
            priorCellValueSql = "2";
		}
		else if (string.Equals(hasRelshipView, "left", StringComparison.Ordinal))
		{
            priorCellValueSql = "3";
        }
		else
		{
            priorCellValueSql = "1";
        }
        var ConnectionHandler = _database.InnDatabase;

        string strSql;
        // Empty-row template. It starts with one delimiter and each column adds " |", so a related
        // grid with two properties ends as "| | | |".
        string delim = "|";
        string bgColor = string.Empty;
        string PropertyTableName = ConnectionHandler.GetTableName("Property");//Property

        var cmd = new InnovatorDBCommandParameterCollection();

        // Reserves column index 0 for a blank, non-editable 24-pixel column. It is described to
        // the script as propsArr[0] named 'L', so property columns start at index 1.
        if (!string.IsNullOrEmpty(relTypeRelatedId))
        {//Don't show the type properties(title, history & related stuff)
            headCell.InnerText = string.Empty;

            var headCellWithOtherAttributes = (XmlElement)genColumn.CloneNode(true);
            headCellWithOtherAttributes.SetAttribute("width", "24");
            headCellWithOtherAttributes.SetAttribute("edit", "NOEDIT");
            headCellWithOtherAttributes.SetAttribute("align", "center");
            headCellWithOtherAttributes.SetAttribute("order", Conversions.ToString(index));

            _ = thead.AppendChild(headCell.CloneNode(true));
            _ = columns.AppendChild(headCellWithOtherAttributes);

            // Seeds the color list with a white entry for the extra column, keeping bgColor
            // entries aligned with column indexes.
            bgColor = "#ffffff|";
            delim = "| |";
            index += 1;

            JSstring += "propsArr[0]=new Object();propsArr[0].name='L';propsArr[0].DRL='L';propsArr[0].data_type='';propsArr[0].data_source='';propsArr[0].propID='';";

            //generate unite select ID its an item properties(rel & src) and and its property_opt - using two SELECTS in two cols with ORDER BY too
            _ = cmd.Add("@relship_id_id", InnovatorDataType.Id, relTypeRelId);
            _ = cmd.Add("@related_id_id", InnovatorDataType.Id, relTypeRelatedId);
            _ = cmd.Add("@int_two", InnovatorDataType.Integer, 2);

            // Each nullable column is paired through the function sqlNull supplies with a
            // fallback. Label falls back to name, width to 120, alignment to "left", sort order to
            // 1000000 and pattern to MM/dd/yyyy. Rows are kept only where is_hidden2, defaulting
            // to '0', equals @is_hidden2.
            strSql = " SELECT * FROM (" +
"   SELECT " + ConnectionHandler.sqlNull() + "(label,name) header, name, id, " +
"   " + ConnectionHandler.sqlNull() + "(column_width,@int_120) col_width, " + ConnectionHandler.sqlNull() + "(column_alignment,@str_left) col_alignment, @str_zero is_related, " +
"   " + ConnectionHandler.sqlNull() + "(data_type,@str_whitespace) d_type, " + ConnectionHandler.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2, " +
"   " + ConnectionHandler.sqlNull() + "(sort_order,@int_1000000) s_order, " + priorCellValueSql + " prior1, " +
"   " + ConnectionHandler.sqlNull() + "(pattern,@date_pattern) date_pattern" +
"   FROM " + PropertyTableName + "" +
"   WHERE source_id=@relship_id_id " +
"   UNION " +
"   SELECT " + ConnectionHandler.sqlNull() + "(label,name) header, name, id, " +
"   " + ConnectionHandler.sqlNull() + "(column_width,@int_120) col_width, " + ConnectionHandler.sqlNull() + "(column_alignment,@str_left) col_alignment, @str_one is_related, " +
"   " + ConnectionHandler.sqlNull() + "(data_type,@str_whitespace) d_type, " + ConnectionHandler.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2, " +
"   " + ConnectionHandler.sqlNull() + "(sort_order,@int_1000000) s_order, @int_two prior1, " +
"   " + ConnectionHandler.sqlNull() + "(pattern,@date_pattern) date_pattern" +
"   FROM " + PropertyTableName +
"   WHERE source_id=@related_id_id) tmp" +
"  WHERE " + ConnectionHandler.sqlNull() + "(is_hidden2,@str_zero)=@is_hidden2" +
"  ORDER BY prior1, s_order, name";
        }
        else
        {
            // Without a related type only the relationship's own properties are read, ordered by
            // sort order and then name, with no prior1 column.
            _ = cmd.Add("@relship_id_id", InnovatorDataType.Id, relTypeRelId);

            strSql = " SELECT * FROM (" +
"   SELECT " + ConnectionHandler.sqlNull() + "(label,name) header, name, id, " +
"   " + ConnectionHandler.sqlNull() + "(column_width,@int_120) col_width, " + ConnectionHandler.sqlNull() + "(column_alignment,@str_left) col_alignment, @str_zero is_related, " +
"   " + ConnectionHandler.sqlNull() + "(data_type,@str_whitespace) d_type, " + ConnectionHandler.sqlNull() + "(data_source,@str_whitespace) d_source, is_hidden2, " +
"   " + ConnectionHandler.sqlNull() + "(sort_order,@int_1000000) s_order, " +
"   " + ConnectionHandler.sqlNull() + "(pattern,@date_pattern) date_pattern" +
"   FROM " + PropertyTableName +
"   WHERE source_id=@relship_id_id) " +
" tmp WHERE " + ConnectionHandler.sqlNull() + "(is_hidden2,@str_zero)=@is_hidden2 ORDER BY s_order, name";
        }

        // These parameters are added after the SQL text is built but before it runs, so both query
        // variants can refer to them.
        _ = cmd.Add("@date_pattern", InnovatorDataType.String, "MM/dd/yyyy");
        _ = cmd.Add("@str_left", InnovatorDataType.String, "left");
        _ = cmd.Add("@str_zero", InnovatorDataType.String, "0");
        _ = cmd.Add("@str_one", InnovatorDataType.String, "1");
        _ = cmd.Add("@int_120", InnovatorDataType.Integer, 120);
        _ = cmd.Add("@int_1000000", InnovatorDataType.Integer, 1000000);
        _ = cmd.Add("@is_hidden2", InnovatorDataType.Boolean, "0");
        _ = cmd.Add("@str_whitespace", InnovatorDataType.String, " ");

        var rs = ConnectionHandler.ExecuteSelectCommand(strSql, cmd);
        while (!rs.Eof)
        {
            string id = rs.GetValue<string>("id");
            string php_prop_name = rs.GetValue<string>("name");
            string curr_prop_data_type = rs.GetValue<string>("d_type");
            string curr_prop_data_source = (rs.GetValue<string>("d_source") ?? string.Empty).Trim();
            // Rows from the related type's SELECT carry is_related "1" and become 'R' in propsArr;
            // relationship rows become 'D'.
            string is_related = string.Equals(rs["is_related", null]?.ToString(), "1", StringComparison.Ordinal) ? "R" : "D";

            //generate bgcolor by row and proper cell width
            bgColor = string.Equals(rs["is_related", null]?.ToString(), "1", StringComparison.Ordinal) ? bgColor + "#ffffff|" : bgColor + "#f3f3f3|";

            //define props array
            JSstring += "propsArr[" + Conversions.ToString(index) + "]=new Object();" +
                "propsArr[" + Conversions.ToString(index) + "].name='" + php_prop_name + "';" +
                "propsArr[" + Conversions.ToString(index) + "].DRL='" + is_related + "';" +
                "propsArr[" + Conversions.ToString(index) + "].data_type='" + curr_prop_data_type + "';" +
                "propsArr[" + Conversions.ToString(index) + "].data_source='" + curr_prop_data_source + "';" +
                "propsArr[" + Conversions.ToString(index) + "].propID='" + id + "';\r\n";

            // Header text is the property label, or its name when the label is null.
            headCell.InnerText = rs.GetValue<string>("header");

            var headCellWithOtherAttributes = (XmlElement)genColumn.CloneNode(true);

            // Every property column starts as an editable FIELD; list types overwrite edit with a
            // COMBO reference below.
            headCellWithOtherAttributes.SetAttribute("edit", "FIELD");//prop1
            headCellWithOtherAttributes.SetAttribute("order", Conversions.ToString(index));//prop1
            headCellWithOtherAttributes.SetAttribute("width", rs.GetValue<string>("col_width"));//prop1
            headCellWithOtherAttributes.SetAttribute("align", rs.GetValue<string>("col_alignment"));//prop1

            delim += " |";//bgColor
            // Type names are matched ordinally and case-sensitively; unmatched types keep only the
            // base column attributes.
            if (string.Equals(curr_prop_data_type, "integer", StringComparison.Ordinal) || string.Equals(curr_prop_data_type, "decimal", StringComparison.Ordinal))
            {
                headCellWithOtherAttributes.SetAttribute("sort", "NUMERIC");
                headCellWithOtherAttributes.SetAttribute("inputformat", "#####");
                headCellWithOtherAttributes.SetAttribute("locale", "enUS");
            }
            else if (string.Equals(curr_prop_data_type, "float", StringComparison.Ordinal))
            {
                headCellWithOtherAttributes.SetAttribute("sort", "NUMERIC");
                headCellWithOtherAttributes.SetAttribute("inputformat", "###.##");
                headCellWithOtherAttributes.SetAttribute("locale", "enUS");
            }
            else if (string.Equals(curr_prop_data_type, "date", StringComparison.Ordinal))
            {
                headCellWithOtherAttributes.SetAttribute("sort", "DATE");
                headCellWithOtherAttributes.SetAttribute("inputformat", rs.GetValue<string>("date_pattern"));
                headCellWithOtherAttributes.SetAttribute("locale", "enUS");
            }
            else if (string.Equals(curr_prop_data_type, "color", StringComparison.Ordinal))
            {
                headCellWithOtherAttributes.SetAttribute("bgInvert", "false");
            }
            else if (string.Equals(curr_prop_data_type, "list", StringComparison.Ordinal) ||
                    string.Equals(curr_prop_data_type, "color list", StringComparison.Ordinal) ||
                    string.Equals(curr_prop_data_type, "filter list", StringComparison.Ordinal))
            {//List process
                if (string.Equals(curr_prop_data_type, "color list", StringComparison.Ordinal))
                {
                    headCellWithOtherAttributes.SetAttribute("bgInvert", "false");
                }

                // A list property with no data source, or whose list yields no XML, points at the
                // empty template list 0.
                if (string.IsNullOrEmpty(curr_prop_data_source))
                {
                    headCellWithOtherAttributes.SetAttribute("edit", "COMBO:0");
                }
                else
                {
                    // Builds a new list element whose id is the current comboCounter. It starts
                    // with an empty entry followed by one entry per Value, with a Value's label
                    // falling back to its value. The counter is incremented only after a list is
                    // actually appended.
                    XmlElement List = _cacheList.GetList(curr_prop_data_source, CriteriaType.Id).ToXml(doc);

                    if (List is null)
                    {
                        headCellWithOtherAttributes.SetAttribute("edit", "COMBO:0");
                    }
                    else
                    {
                        headCellWithOtherAttributes.SetAttribute("edit", "COMBO:" + Conversions.ToString(comboCounter));
                        var values = List.SelectNodes("Value");
                        List = doc.CreateElement("list");
                        List.SetAttribute("id", Conversions.ToString(comboCounter));

                        var listItem = doc.CreateElement("listitem");
                        listItem.SetAttribute("value", string.Empty);
                        listItem.SetAttribute("label", string.Empty);
                        _ = List.AppendChild(listItem.CloneNode(true));

                        foreach (XmlElement value in values)
                        {
                            string val = value.GetAttribute("value");
                            string lab = value.GetAttribute("label");

                            if (string.IsNullOrEmpty(lab))
                            {
                                lab = val;
                            }

                            listItem.SetAttribute("value", val);
                            listItem.SetAttribute("label", lab);
                            _ = List.AppendChild(listItem.CloneNode(true));
                        }

                        _ = table.AppendChild(List);
                        comboCounter += 1;
                    }
                }
            }

            // Header cells and column definitions are appended in the same order and share one
            // index, which keeps thead, columns and propsArr aligned.
            _ = thead.AppendChild(headCell.CloneNode(true));
            _ = columns.AppendChild(headCellWithOtherAttributes);

            index += 1;

            _ = rs.MoveNext();
        }

        // With no columns at all bgColor is empty, and the single space makes the Substring below
        // yield an empty string instead of failing on length -1.
        if (string.IsNullOrEmpty(bgColor))
        {
            bgColor = " ";
        }

        // The trailing '|' is cut before splitting in JavaScript. Example: "#ffffff|#f3f3f3|"
        // becomes the two-element array ['#ffffff', '#f3f3f3'].
        JSstring += "EMPTYROW_const='" + delim + "';\r\n" +
"BGCOLOR_const='" + bgColor.Substring(0, bgColor.Length - 1) + "'.split('" + "|" + "');";

        // The script element is created in OutDom directly, so it needs no import, unlike the
        // table built in the separate document.
        var script = OutDom.CreateElement("Script");//create element to script
        script.InnerText = JSstring;

        //add new elements to borders
        _ = borders.AppendChild(OutDom.ImportNode(doc.DocumentElement, true));//table to dom
        _ = borders.AppendChild(script);//script to dom
    }

    #endregion
}

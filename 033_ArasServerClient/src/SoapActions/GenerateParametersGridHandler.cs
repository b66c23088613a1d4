/*
 * Builds the XML grid for editing an item's classification parameters. It loads a fixed table
 * skeleton into OutDom and finds the item's class in its item type's class structure. Then, for
 * each property whose class passes the LtOrEq check, it appends a row. List, item, filter list and
 * boolean properties also get a dropdown list and a listsInfo entry that links the row id to the
 * list number. One row template and one list template are refilled and cloned for each property.
 * At the end the table is moved under the element that Soap.MakeBordersImplementation returns.
 */
using System.Collections;
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Client.SoapActions
{
    internal sealed class GenerateParametersGridHandler : IActionHandler<GenerateParametersGrid>
    {
        private readonly ICacheItemType _cacheItemType;
        private readonly ICacheList _cacheList;
        private readonly ICacheProperties _cacheProperties;
        private readonly IErrorLookup _errorLookup;
        private readonly IGetItem _getItem;

        public GenerateParametersGridHandler(ICacheItemType cacheItemType,
            ICacheList cacheList,
            ICacheProperties cacheProperties,
            IErrorLookup errorLookup,
            IGetItem getItem)
        {
            _cacheItemType = cacheItemType;
            _cacheList = cacheList;
            _cacheProperties = cacheProperties;
            _errorLookup = errorLookup;
            _getItem = getItem;
        }

        public void Invoke(GenerateParametersGrid action)
        {
            var outDom = action.OutDom;
            var item = Soap.GetNotNullRequestItem(action.InDom, _errorLookup);
            var info = _cacheItemType.GetItemType(item);

            // The skeleton has three columns, and only Value (edit='FIELD') can be edited;
            // listsInfo starts empty and is filled per list-backed property.
            outDom.LoadXml("<table delim='|' editable='true' font='Arial-8'        draw_grid='true' enableHtml='false'        enterAsTab='false'  bgInvert='false'" +
                            "        onStart='onGridLoad' onEditCell='onParamsGridCellEdit' onXMLLoaded='onXmlLoaded'" +
                            "        onKeyPressed='onGridKeyPressed'><thead>" +
                            "\t<th align='center'>Property</th>" +
                            "\t<th align='center'>Value</th>" +
                            "\t<th align='center'>Sort order</th></thead>" +
                            "<columns>" +
                            "\t<column width='20%' edit='NOEDIT' align='left' order='0'/>" +
                            "\t<column width='70%' edit='FIELD' align='left' order='1'/>" +
                            "\t<column width='10%' edit='NOEDIT' align='left' order='2'/></columns><listsInfo></listsInfo></table>");

            var classificationAsString = BaseXml.GetNodeElement(item, "classification");
            var itemClassPath = info.ClassStructure.Item(classificationAsString);

            // If the classification does not resolve, or resolves to a node without a parent
            // structure item, the method returns with only the skeleton, before the border step.
            if ((!ReferenceEquals(itemClassPath?.ParentStructureItem, null)) == false)
            {
                return;
            }

            var tableElement = outDom.SelectSingleNode("/table");

            // This row and its cells are templates: each property overwrites id, action, text and
            // fdt and then appends a clone.
            var trElement = outDom.CreateElement("tr");

            var columnNameTd = outDom.CreateElement("td");
            columnNameTd.SetAttribute("align", "left");

            var columnTypeTd = outDom.CreateElement("td");

            var columnOrderTd = outDom.CreateElement("td");
            columnOrderTd.SetAttribute("align", "left");

            trElement.AppendChild(columnNameTd);
            trElement.AppendChild(columnTypeTd);
            trElement.AppendChild(columnOrderTd);

            var listElement = outDom.CreateElement("list");
            var listitemElement = outDom.CreateElement("listitem");

            var listsInfoNode = tableElement.SelectSingleNode("listsInfo");

            var listRowElement = outDom.CreateElement("list");

            var listCounter = 0;
            var selectListCache = new Hashtable();

            foreach (var propertyInfo in info.GetProperties(_cacheProperties))
            {
                var currPropClass = info.ClassStructure.Item(propertyInfo.ClassPath);
                // A property is kept only when its class path resolves to a node with a parent and
                // LtOrEq(property class, item class) holds.
                if (!ReferenceEquals(currPropClass?.ParentStructureItem, null)
                    && info.ClassStructure.LtOrEq(currPropClass, itemClassPath))
                {
                    var propLabel = propertyInfo.Label;
                    var propName = propertyInfo.Name;
                    var sortOrder = propertyInfo.SortOrder;

                    if (string.IsNullOrEmpty(propLabel))
                    {
                        propLabel = propName;
                    }

                    var dataType = propertyInfo.DataType;
                    var dataSource = propertyInfo.DataSource;

                    var propertyId = propertyInfo.Id;
                    trElement.SetAttribute("id", propertyId);
                    // The name is wrapped in single quotes, so a property named weight gives
                    // action="'weight'".
                    trElement.SetAttribute("action", "'" + propName + "'");
                    columnNameTd.InnerText = propLabel;

                    columnTypeTd.SetAttribute(
                        "fdt",
                        DataTypesConverter.InnDataTypesToString(dataType));
                    // A property without a sort order gets an empty cell, not "0".
                    columnOrderTd.InnerText = sortOrder.HasValue
                        ? sortOrder.ToString()
                        : string.Empty;

                    switch (dataType)
                    {
                        case InnovatorDataType.List:
                        case InnovatorDataType.Item:
                        // The when guard covers only FilterList, so a filter list without a data
                        // source gets a plain row with no list, while List, Item and Boolean
                        // always get a list.
                        case InnovatorDataType.FilterList
                            when !string.IsNullOrEmpty(dataSource):
                        case InnovatorDataType.Boolean:
                        {
                            // The key joins the data type and the data source with a colon, so a
                            // Boolean with no data source gets a key with an empty part after the
                            // colon.
                            var selectListKey = Conversions.ToString(dataType) + ":" + dataSource;
                            object[] listInfo;

                            if (selectListCache.Contains(selectListKey))
                            {
                                listInfo = (object[])selectListCache[selectListKey];
                            }
                            else
                            {
                                // Setting InnerText to empty clears the previous property's
                                // options from the reused template, and the id is set to the
                                // current counter.
                                listElement.InnerText = string.Empty;
                                listElement.SetAttribute("id", listCounter.ToString(CultureInfo.InvariantCulture));

                                // Non-boolean lists start with a blank option, whose value and
                                // label are both empty.
                                if (dataType != InnovatorDataType.Boolean)
                                {
                                    listitemElement.SetAttribute("value", string.Empty);
                                    listitemElement.SetAttribute("label", string.Empty);

                                    listElement.AppendChild(listitemElement.CloneNode(true));
                                }

                                // If GetList returns null, the list keeps only the blank option,
                                // or has no options for a Boolean.
                                var listInfo1 = _cacheList.GetList(dataSource);

                                if (!ReferenceEquals(listInfo1, null))
                                {
                                    // Filter lists read the ItemsAndFiltersList relationships;
                                    // every other type reads ListValues.
                                    var relationship = dataType == InnovatorDataType.FilterList
                                        ? ListInfo.TypeOfRelationship.ItemsAndFiltersList
                                        : ListInfo.TypeOfRelationship.ListValues;
                                    var listValuesRelationships =
                                        listInfo1.GetRelationships(relationship, string.Empty, _getItem);

                                    foreach (XmlElement listValuesOption in listValuesRelationships)
                                    {
                                        var val = BaseXml.GetNodeElement(listValuesOption, "value");
                                        var label = BaseXml.GetNodeElement(listValuesOption, "label");

                                        // An option without a label shows its value instead.
                                        if (string.IsNullOrEmpty(label))
                                        {
                                            label = val;
                                        }

                                        listitemElement.SetAttribute("value", val);
                                        listitemElement.SetAttribute("label", label);

                                        listElement.AppendChild(listitemElement.CloneNode(true));
                                    }
                                }

                                // The clone freezes this list before the template is cleared
                                // again; the counter then moves on, so the first list built gets
                                // id 0 and the second gets id 1.
                                listInfo = new object[] { listCounter, listElement.CloneNode(true) };
                                listCounter++;
                            }

                            XmlElement li;
                            // Each listsInfo entry ties a row id to a list number; a property
                            // whose list was built third gets listNumber 2.
                            listRowElement.SetAttribute("rowID", propertyId);

                            var listCounter1 = Conversions.ToInteger(listInfo[0]);
                            listRowElement.SetAttribute(
                                "listNumber",
                                Conversions.ToString(listCounter1));

                            listsInfoNode.AppendChild(listRowElement.CloneNode(true));

                            li = (XmlElement)listInfo[1];
                            // The list is appended directly under the table, just before the row
                            // that uses it.
                            tableElement.AppendChild(li.CloneNode(true));

                            break;
                        }
                    }

                    // Every property that passes the class check gets a row, whether or not it has
                    // a list.
                    tableElement.AppendChild(trElement.CloneNode(true));
                }
            }

            var xmlResult = outDom.DocumentElement;
            var borderResult = Soap.MakeBordersImplementation(outDom);

            // DocumentElement is already in outDom, so AppendChild moves the table under the
            // returned node rather than copying it.
            borderResult.AppendChild(xmlResult);
        }
    }
}

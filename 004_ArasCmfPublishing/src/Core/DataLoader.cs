/*
 * Loads the metadata and content of one document for tabular views and builds its tree model.
 * LoadMetaData is the entry point. It sends one meta AML batch for the content type and every
 * view, and turns the result into element type and property models plus per-view column, tree and
 * column group models. It then builds the element type hierarchy. A second batch reads the item's
 * stored element and property rows, label method names and styles, and LoadItems applies the add,
 * delete and update deltas found in the constructor's base XML. Tree and table items go into the
 * caller's DataStore, and computed property dependencies are mapped last.
 */
namespace Aras.Cmf.Publishing.Core
{
    using Aras.IOM;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Load meta and content data
    /// </summary>
    internal class DataLoader
    {
        /// <summary>
        /// Innovator instance used to run AML requests
        /// </summary>
        private readonly Aras.IOM.Innovator aras;

        /// <summary>
        /// Stores the xml document that is passed to the constructor
        /// </summary>
        private readonly string baseXml;

        /// <summary>
        /// Partial AML text for MetaAml (meta aml)
        /// </summary>
        private const string MetaAmlPart = "' action='get' select='linked_item_type'>"
            + "<Relationships>"
            + "<Item type='cmf_ElementType'"
            + " action='get'"
            + " select='id, keyed_name, parent'>"
            + "<Relationships>"
            + "<Item type='cmf_PropertyType'"
            + " action='get'"
            + " select='id, keyed_name, sort_order, data_type, generated_type'>"
            + "<Relationships>"
            + "<Item type='cmf_ComputedProperty'"
            + " action='get'"
            + " select='on_client_compute_method'>"
            + "<Relationships>"
            + "<Item type='cmf_ComputedPropertyDependency' action='get' select='related_id'>"
            + "</Item>"
            + "</Relationships>"
            + "</Item>"
            + "</Relationships>"
            + "</Item>"
            + "<Item type='cmf_ElementBinding'"
            + " action='get'"
            + " select='id, reference_type, tracking_mode, new_row_mode'>"
            + "<Relationships>"
            + "<Item type='cmf_PropertyBinding' select='id, reference_type_property_id(name), property, read_only' />"
            + "</Relationships>"
            + "</Item>"
            + "</Relationships>"
            + "</Item>"
            + "</Relationships>"
            + "</Item>";

        /// <summary>
        /// Partial AML text for view in MetaAml (meta aml)
        /// </summary>
        private const string MetaCurrentViewAmlPart = "' select='id, tree_label_method, default_header_style(*), grid_border_color(*)'>"
            + "<Relationships>"
            + "<Item type='cmf_TabularViewColumn'"
            + " action='get'"
            + " select='header, property, col_order, id,classification, editor_data_source_list, editor_data_source_method(name),"
            + " editor_header_1_for_list_label, editor_header_1_width, editor_header_2_for_list_value, editor_header_2_width,"
            + " content_style, header_style, initial_width, date_pattern'>"
            + "<Relationships>"
            + "<Item type='cmf_AdditionalPropertyType' action='get' select='additional_property' />"
            + "</Relationships></Item>"
            + "<Item type='cmf_TabularViewTree' action='get' select='element_type, document_element_icon, label'></Item>"
            + "<Item type='cmf_TabularViewHeaderRows' action='get' select='id, related_id'>"
            + "<related_id><Item type='cmf_TabularViewHeaderRow' action='get' select='group_level, header_style'>"
            + "<header_style><Item type='CMF_Style' action='get'/></header_style>"
            + "<Relationships>"
            + "<Item type='cmf_TabularViewColumnGroups' action='get' select='label, start_column, end_column, group_style'/>"
            + "</Relationships>"
            + "</Item></related_id>"
            + "</Item>"
            + "</Relationships></Item>";

        /// <summary>
        /// Instantiate new DataLoader instance
        /// </summary>
        /// <param name="baseXml">content type xml</param>
        public DataLoader(string baseXml, Innovator innovator)
        {
            // The base XML stays unparsed until LoadItems. There, only its first node's action
            // attribute and the add, delete and update relationship items under the loaded item
            // are read.
            this.baseXml = baseXml;
            // Both AML requests in this class, the meta query and the item query, go through this
            // Innovator instance. It also supplies the XML documents and Item objects used to
            // parse fragments.
            this.aras = innovator;
        }

        /// <summary>
        /// Comparer class for TableItemType instances
        /// </summary>
        private class TableItemTypeComparer : IComparer<TableItemModel>
        {
            /// <summary>
            /// Orders table items ascending by sortOrder, so a cell whose property has a lower sort
            /// order comes first in its row. A null argument throws instead of being sorted to one
            /// end. List.Sort is not stable, so cells with equal sort orders may come out in any
            /// order.
            /// </summary>
            public int Compare(TableItemModel a, TableItemModel b)
            {
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(a));
                }

                if (b == null)
                {
                    throw new ArgumentNullException(nameof(b));
                }

                if (a.sortOrder > b.sortOrder)
                {
                    return 1;
                }

                if (a.sortOrder < b.sortOrder)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Comparer class for DocElementType instances
        /// </summary>
        private class DocElementComparer : IComparer<DocumentElementType>
        {
            /// <summary>
            /// Orders stored elements ascending by sortOrder. GenerateModels gives elements with an
            /// empty sort_order -1, so they sort before every element with a non-negative order.
            /// </summary>
            public int Compare(DocumentElementType a, DocumentElementType b)
            {
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(a));
                }

                if (b == null)
                {
                    throw new ArgumentNullException(nameof(b));
                }

                if (a.sortOrder > b.sortOrder)
                {
                    return 1;
                }

                if (a.sortOrder < b.sortOrder)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Comparer class for SpreadSheetColumn instances
        /// </summary>
        private class SpreadsheetColumnComparer : IComparer<SpreadSheetColumn>
        {
            /// <summary>
            /// Orders columns ascending by columnOrder. GenerateSpreadSheetColumns gives a column
            /// with an empty col_order -1, so it lands in front: orders 2, -1, 1 sort to -1, 1, 2.
            /// </summary>
            public int Compare(SpreadSheetColumn a, SpreadSheetColumn b)
            {
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(a));
                }

                if (b == null)
                {
                    throw new ArgumentNullException(nameof(b));
                }

                if (a.columnOrder > b.columnOrder)
                {
                    return 1;
                }

                if (a.columnOrder < b.columnOrder)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Orders column groups by their start column only. This is what lets
        /// GenerateSpreadsheetColumnGroups append filler groups in any order and then restore
        /// left-to-right order with a single sort.
        /// </summary>
        private class ColumnGroupComparer : IComparer<ColumnGroup>
        {
            public int Compare(ColumnGroup a, ColumnGroup b)
            {
                if (a == null)
                {
                    throw new ArgumentNullException(nameof(a));
                }

                if (b == null)
                {
                    throw new ArgumentNullException(nameof(b));
                }

                if (a.start > b.start)
                {
                    return 1;
                }

                if (a.start < b.start)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Load spreadsheet columns data
        /// </summary>
        /// <param name="columnNodes">spreadsheet columns nodes</param>
        /// <returns>list of spreadsheet column items</returns>
        private static List<SpreadSheetColumn> GenerateSpreadSheetColumns(XmlNodeList columnNodes)
        {
            // Builds one model per cmf_TabularViewColumn node of a single view. The returned list
            // is sorted, and its index positions are what the one-based start and end columns of
            // column groups refer to.
            var items = new List<SpreadSheetColumn>();
            for (int i = 0; i < columnNodes.Count; i++)
            {
                var columnOrderValue = QmsUtils.getItemProperty(columnNodes[i], "col_order");
                // A missing col_order stays -1, so the column sorts before all ordered columns. A
                // non-numeric value makes int.Parse throw.
                int columnOrder = -1;
                if (!string.IsNullOrEmpty(columnOrderValue))
                {
                    columnOrder = int.Parse(columnOrderValue, CultureInfo.InvariantCulture);
                }

                // Both additional-property fields come from the column's first
                // cmf_AdditionalPropertyType relationship, if it has one. Every other field is
                // read directly from the column node.
                var spreadSheetColumn = new SpreadSheetColumn
                {
                    id = QmsUtils.getItemProperty(columnNodes[i], "id"),
                    propertyId = QmsUtils.getItemProperty(columnNodes[i], "property"),
                    additPropertyId = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("Relationships/Item[@type='cmf_AdditionalPropertyType']"), "additional_property"),
                    additSourceColumnId = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("Relationships/Item[@type='cmf_AdditionalPropertyType']"), "source_id"),
                    label = QmsUtils.getItemProperty(columnNodes[i], "header"),
                    columnOrder = columnOrder,
                    editorType = QmsUtils.getItemProperty(columnNodes[i], "classification"),
                    editorDataSourceMethod = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("editor_data_source_method/Item"), "name"),
                    editorDataSourceList = QmsUtils.getItemProperty(columnNodes[i], "editor_data_source_list"),
                    editorHeader1 = QmsUtils.getItemProperty(columnNodes[i], "editor_header_1_for_list_label"),
                    editorHeader1Width = QmsUtils.getItemProperty(columnNodes[i], "editor_header_1_width"),
                    editorHeader2 = QmsUtils.getItemProperty(columnNodes[i], "editor_header_2_for_list_value"),
                    editorHeader2Width = QmsUtils.getItemProperty(columnNodes[i], "editor_header_2_width"),
                    headerStyleId = QmsUtils.getItemProperty(columnNodes[i], "header_style"),
                    datePattern = QmsUtils.getItemProperty(columnNodes[i], "date_pattern"),
                    contentStyleId = QmsUtils.getItemProperty(columnNodes[i], "content_style"),
                    initialWidth = QmsUtils.getItemProperty(columnNodes[i], "initial_width"),
                };
                // When the column shows an additional property, the column's own property is also
                // recorded as the parent of that additional property.
                if (!string.IsNullOrEmpty(spreadSheetColumn.additPropertyId))
                {
                    spreadSheetColumn.additParentPropertyId = spreadSheetColumn.propertyId;
                }
                items.Add(spreadSheetColumn);
            }

            // Sorting here fixes the column positions that column groups are resolved against
            // later.
            items.Sort(new SpreadsheetColumnComparer());

            return items;
        }

        /// <summary>
        /// Maps each element type id named on a cmf_TabularViewTree row to the icon shown for that
        /// type. If two rows name the same element type, the later row wins, because the indexer
        /// assigns rather than adds.
        /// </summary>
        private static Dictionary<string, TreeData> GenerateSpreadSheetTree(XmlNodeList treeNodes)
        {
            var treeData = new Dictionary<string, TreeData>();
            for (int i = 0; i < treeNodes.Count; i++)
            {
                var elementTypeId = QmsUtils.getItemProperty(treeNodes[i], "element_type");
                treeData[elementTypeId] = new TreeData
                {
                    icon = QmsUtils.getItemProperty(treeNodes[i], "document_element_icon"),
                };
            }

            return treeData;
        }
        /// <summary>
        /// Turns one header row of a view into column groups that together cover the columns. The
        /// listed groups are sorted by start, and empty-labelled filler groups are added for
        /// uncovered columns in front of, between and after them. Each group then gets the ids of
        /// its columns, and the list is sorted again. Example with 10 columns and groups 2..3 and
        /// 6..8: fillers 1..1, 4..5 and 9..10 are added, giving five groups in start order.
        /// </summary>
        private List<ColumnGroup> GenerateSpreadsheetColumnGroups(XmlNode columnGroupNode, List<SpreadSheetColumn> spreadSheetColumns)
        {
            // A view without a cmf_TabularViewHeaderRows relationship gets an empty list, not one
            // filler covering every column.
            if(columnGroupNode == null)
            {
                return new List<ColumnGroup>();
            }
            // The header row relationship is copied into its own document. That way the absolute
            // path below starts at this relationship item rather than at the whole meta result.
            var doc = aras.newXMLDocument();
            doc.LoadXml(columnGroupNode.OuterXml);
            var headerRowNode = doc.SelectSingleNode("/Item/related_id/Item[@type=\"cmf_TabularViewHeaderRow\"]");
            var level = QmsUtils.getItemProperty(headerRowNode, "group_level");
            // Every group read from this row shares the row's group level. An empty group_level
            // leaves it at -1.
            int groupLavel = -1;
            if (!string.IsNullOrEmpty(level))
            {
                groupLavel = int.Parse(level, CultureInfo.InvariantCulture);
            }
            var columnGroupNodes = headerRowNode.SelectNodes("./Relationships/Item[@type=\"cmf_TabularViewColumnGroups\"]");
            var result = new List<ColumnGroup>();
            for (int i = 0; i < columnGroupNodes.Count; i++)
            {
                var node = columnGroupNodes[i];
                // start_column and end_column are one-based and inclusive. Both must be present
                // and numeric, because int.Parse throws on an empty or non-numeric value.
                ColumnGroup item = new ColumnGroup
                {
                    start = int.Parse(QmsUtils.getItemProperty(node, "start_column"), CultureInfo.InvariantCulture),
                    end = int.Parse(QmsUtils.getItemProperty(node, "end_column"), CultureInfo.InvariantCulture),
                    id = QmsUtils.getItemProperty(node, "id"),
                    label = QmsUtils.getItemProperty(node, "label"),
                    styleId = QmsUtils.getItemProperty(node, "group_style"),
                    level = groupLavel
                };
                result.Add(item);

            }

            // The sort must come before filler insertion, because the gap checks below compare
            // each group only with its next neighbour in the list.
            result.Sort(new ColumnGroupComparer());

            // When the first group does not start at column 1, a filler group is inserted in
            // front. The filler stops before that group, so for 10 columns and one group 4..6 the
            // filler covers 1..3.
            if(result.Count != 0 && result[0].start != 1)
            {
                var columnGroup = new ColumnGroup()
                {
                    level = 2,
                    start = 1,
                    end = result[0].start - 1,
                    label = string.Empty
                };
                result.Insert(0, columnGroup);
            }
            // n is fixed before the loop, so filler groups appended inside it are never checked
            // themselves. Only the listed groups and the front filler are compared with their
            // successors. Fillers are appended at the end, which is why the list is sorted again
            // later.
            for (int i = 0, n = result.Count; i < n; i++)
            {
                // After the last group, a filler runs up to the column count unless that group
                // already ends there. For example, a last group 6..8 with 10 columns yields a
                // filler 9..10.
                if(i == n - 1)
                {
                    if(result[i].end == spreadSheetColumns.Count)
                    {
                        break;
                    }
                    var columnGroup = new ColumnGroup()
                    {
                        level = 2,
                        start = result[i].end + 1,
                        end = spreadSheetColumns.Count,
                        label = string.Empty
                    };
                    result.Add(columnGroup);
                }
                else if(result[i].end + 1 != result[i+1].start)
                {
                    // A gap between neighbours becomes a filler covering exactly the missing
                    // columns. For example, 2..3 followed by 6..8 yields 4..5.
                    var columnGroup = new ColumnGroup()
                    {
                        level = 2,
                        start = result[i].end + 1,
                        end = result[i+1].start - 1,
                        label = string.Empty
                    };
                    result.Add(columnGroup);
                }
            }
            // Fills each group's column ids from the sorted column list. Group start..end maps to
            // indexes start-1..end-1, clipped to the list. A group 4..6 takes the fourth to sixth
            // column ids, and a group lying past the last column takes none.
            for(int i = 0; i < result.Count; i++)
            {
                var item = result[i];
                Collection<string> columIds = new Collection<string>();
                for (int j = item.start - 1; j < spreadSheetColumns.Count && j < item.end && j >=0; j++)
                {
                    columIds.Add(spreadSheetColumns[j].id);
                }
                item.columnIds = columIds;
            }
            // Restores left-to-right order after filler groups were appended at the end of the
            // list.
            result.Sort(new ColumnGroupComparer());
            return result;
        }

        /// <summary>
        /// Load data model
        /// </summary>
        /// <param name="itemNodes">are needed to take data from the DOM</param>
        /// <param name="docElementTypes">list is filled with doc element model</param>
        /// <param name="tableItems">list is filled with table items model</param>
        private void GenerateModels(XmlNodeList itemNodes, List<DocumentElementType> docElementTypes, List<TableItemType> tableItems)
        {
            // Each row is classified by its reference_id: rows that have one are stored document
            // elements, and rows without one are property values. Both lists are appended to
            // rather than replaced, so LoadItems can call this first for stored rows and again for
            // added deltas.
            for (int i = 0; i < itemNodes.Count; i++)
            {
                var referenceId = QmsUtils.getItemProperty(itemNodes[i], "reference_id");
                // if is document element type
                if (!string.IsNullOrEmpty(referenceId))
                {
                    // An element with an empty sort_order keeps -1. GenerateRootItems later turns
                    // this into 128 for root-level items, while deeper levels keep -1.
                    var sortOrderValue = QmsUtils.getItemProperty(itemNodes[i], "sort_order");
                    int sortOrder = -1;
                    if (!string.IsNullOrEmpty(sortOrderValue))
                    {
                        sortOrder = int.Parse(sortOrderValue, CultureInfo.InvariantCulture);
                    }

                    // The element's type is the row's type attribute, which tree building matches
                    // against element type names. relatedId holds the reference id that child
                    // elements point to through parent_reference_id and that property values point
                    // to through element_reference_id.
                    docElementTypes.Add(new DocumentElementType
                    {
                        id = itemNodes[i].getAttribute("id"),
                        parentRelId = QmsUtils.getItemProperty(itemNodes[i], "parent_reference_id"),
                        relatedId = referenceId,
                        type = itemNodes[i].getAttribute("type"),
                        sortOrder = sortOrder,
                        boundItemId = QmsUtils.getItemProperty(itemNodes[i], "bound_item_id"),
                        boundItemConfigId = QmsUtils.getItemProperty(itemNodes[i], "bound_item_config_id"),
                        trackingMode = QmsUtils.getItemProperty(itemNodes[i], "tracking_mode"),
                    });
                }
                // if is property type
                else
                {
                    // cmf_style holds an AML fragment as text. It is loaded into a fresh Item and
                    // converted, and a value without it keeps a null style.
                    var styleContentAml = QmsUtils.getItemProperty(itemNodes[i], "cmf_style");
                    CmfStyle style = null;
                    if (!string.IsNullOrEmpty(styleContentAml))
                    {
                        var item = aras.newItem();
                        item.loadAML(styleContentAml);
                        style = QmsUtils.GetCmfStyleFromAmlNode(item.node);
                    }
                    // typeId is taken from the row's typeId attribute.
                    // GenerateTableItemsForTreeItem matches it against the generated_type of each
                    // property type to find the property this value belongs to.
                    tableItems.Add(new TableItemType
                    {
                        id = itemNodes[i].getAttribute("id"),
                        value = QmsUtils.getItemProperty(itemNodes[i], "value"),
                        relatedId = QmsUtils.getItemProperty(itemNodes[i], "element_reference_id"),
                        typeId = itemNodes[i].getAttribute("typeId"),
                        cmfStyle = style
                    });
                }
            }
        }
        /// <summary>
        /// Collects every cmf_Style returned by the item query into a map keyed by style id. If an
        /// id appears twice, the node read last is kept.
        /// </summary>
        private static Dictionary<string, CmfStyle> GenerateStyle(XmlDocument xmldom)
        {
            var styleItemNodes = xmldom.SelectNodes("Result/Item[@type='cmf_Style']");

            Dictionary<string, CmfStyle> result = new Dictionary<string, CmfStyle>();
            for (int i = 0; i < styleItemNodes.Count; i++)
            {
                var node = styleItemNodes[i];
                result[QmsUtils.getItemProperty(node, "id")] = QmsUtils.GetCmfStyleFromAmlNode(node);
            }
            return result;
        }
        /// <summary>
        /// Load data from aml response
        /// </summary>
        /// <param name="docElemList">list of going to be loaded doc element types</param>
        /// <param name="itemId">item id for loading</param>
        /// <returns>load result</returns>
        /// <exception cref="XmlException"></exception>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        private LoadItemsResultType LoadItems(List<DocElementInline> docElemList, string itemId, string xml, List<ViewMetaData> viewsMetaData)
        {
            // xml is the base XML held by this loader. Only its first node's action attribute and
            // the delta relationships under the item with itemId are used.
            var xmldom = aras.newXMLDocument();
            xmldom.LoadXml(xml);
            var topElement = xmldom.FirstChild;

            var currentAction = topElement.getAttribute("action");
            // When the action is add, GenerateAmlForItems leaves out the stored-element query, so
            // the model is built from the deltas alone.
            var amlItems = GenerateAmlForItems(docElemList, itemId, viewsMetaData, currentAction);
            var results = aras.applyAML(amlItems);
            var resultXml = aras.newXMLDocument();
            // Only the Result element is copied into a new document, so the paths below can start
            // with Result.
            resultXml.LoadXml(results.dom.SelectSingleNode("//Result").OuterXml);

            // Delta relationships are the Relationships of the base XML item whose id equals
            // itemId. If there is no such node, the stored rows are returned unchanged.
            var addDeltasNode = xmldom.SelectSingleNode($"//Item[@id=\"{itemId}\"]/Relationships");

            // Stored rows sit under the document item's Relationships in the result. The Method
            // and cmf_Style items sit directly under Result and are not picked up by this path.
            var itemNodes = resultXml.SelectNodes("Result/Item/Relationships/Item");

            // Every view receives the same style map instance, which holds every style that any
            // view requested.
            Dictionary<string, CmfStyle> resultStyles = GenerateStyle(resultXml);
            for (int i = 0; i < viewsMetaData.Count; i++)
            {
                viewsMetaData[i].cmfStyles = resultStyles;
                // The label method was requested by id in the same AML batch, so its name is
                // looked up here by that id. If no name comes back, labelMethodName is left unset.
                var nameNode = resultXml.SelectSingleNode($"//Item[@type=\"Method\" and @id='{viewsMetaData[i].labelMethod}']/name");
                if (nameNode != null)
                {
                    viewsMetaData[i].labelMethodName = nameNode.InnerText;
                }
            }

            var originalDocElements = new List<DocumentElementType>();
            var originalTableItems = new List<TableItemType>();
            // Stored rows are modelled first, and the deltas below are applied on top of these two
            // lists.
            GenerateModels(itemNodes, originalDocElements, originalTableItems);

            if (addDeltasNode != null)
            {
                // Added items go through the same classification as stored rows and are appended
                // after them.
                var addDeltaItems = addDeltasNode.SelectNodes("Item[@action=\"add\"]");
                GenerateModels(addDeltaItems, originalDocElements, originalTableItems);

                // Each deleted id is filtered out of the element list, which is rebuilt as a new
                // list on every pass.
                var removeDeltaItems = addDeltasNode.SelectNodes("Item[@action=\"delete\"]");
                for (int i = 0; i < removeDeltaItems.Count; i++)
                {
                    var removedItem = removeDeltaItems[i];
                    originalDocElements = originalDocElements.Where(element => element.id != removedItem.getAttribute("id")).ToList();
                }

                // An update replaces the value of the first property row with the same id and
                // resets its style. A non-empty cmf_style is parsed, and an empty one clears the
                // style. Updates for ids with no matching property row are ignored.
                var updateDeltaItems = addDeltasNode.SelectNodes("Item[@action=\"update\"]");
                for (int i = 0; i < updateDeltaItems.Count; i++)
                {
                    var updatedItem = updateDeltaItems[i];
                    var foundItems = originalTableItems.Where(element => element.id == updatedItem.getAttribute("id")).ToList();
                    if (foundItems.Count > 0)
                    {
                        foundItems[0].value = QmsUtils.getItemProperty(updatedItem, "value");

                        string styleAml = QmsUtils.getItemProperty(updatedItem, "cmf_style");
                        if (!string.IsNullOrEmpty(styleAml))
                        {
                            var styleItem = aras.newItem();
                            styleItem.loadAML(styleAml);
                            foundItems[0].cmfStyle = QmsUtils.GetCmfStyleFromAmlNode(styleItem.node);
                        }
                        else
                        {
                            foundItems[0].cmfStyle = null;
                        }
                    }
                }
            }

            return new LoadItemsResultType
            {
                elementItems = originalDocElements,
                propertiesItems = originalTableItems
            };
        }

        /// <summary>
        /// Adds one cmf_Style get per distinct style id used by any view's column content, column
        /// header or column group. A style shared by several columns or views is therefore
        /// requested only once. The dictionary serves as a set, with the id as both key and value.
        /// </summary>
        private static void AppendStylesToAml(StringBuilder aml, List<ViewMetaData> spreadsheetViews)
        {
            var stylesItems = new Dictionary<string, string>();
            foreach (ViewMetaData spreadsheetView in spreadsheetViews)
            {
                foreach (var column in spreadsheetView.spreadsheetColumns)
                {
                    var contentStyleId = column.contentStyleId;
                    var headerStyleId = column.headerStyleId;
                    if (!string.IsNullOrEmpty(contentStyleId) && !stylesItems.ContainsKey(contentStyleId))
                    {
                        stylesItems[contentStyleId] = contentStyleId;
                    }

                    if (!string.IsNullOrEmpty(headerStyleId) && !stylesItems.ContainsKey(headerStyleId))
                    {
                        stylesItems[headerStyleId] = headerStyleId;
                    }
                }
                foreach (var item in spreadsheetView.spreadsheetColumnGroups)
                {
                    var styleId = item.styleId;
                    if (!string.IsNullOrEmpty(styleId) && !stylesItems.ContainsKey(styleId))
                    {
                        stylesItems[styleId] = styleId;
                    }

                }
            }

            foreach (var styleId in stylesItems.Keys)
            {
                aml.Append("<Item type='cmf_Style' id='");
                aml.Append(styleId);
                aml.Append("' action='get' ");
                aml.Append("select='background_color, text_color, font_family, font_size, font_style, font_weight, text_decoration, text_align'/>");
            }
        }

        /// <summary>
        /// Generate AML text for GetElementTypeData method (aml)
        /// </summary>
        /// <param name="docElemList">list of doc element types going to be added to result aml</param>
        /// <param name="itemId">item id going to be added to result aml</param>
        /// <param name="viewsMetaData">List of views going to be added to result aml</param>
        /// <returns>Aml (aras markup language) text</returns>
        private static string GenerateAmlForItems(List<DocElementInline> docElemList, string itemId, List<ViewMetaData> viewsMetaData, string currentAction)
        {
            // The item type comes from the first element type. Without element types no stored
            // elements are requested.
            var docTypeName = docElemList.FirstOrDefault()?.docTypeName;

            // Everything goes into one AML batch, so a single applyAML returns stored rows, label
            // method names and styles together.
            StringBuilder aml = new StringBuilder("<AML>");
            // An item being added has nothing stored to read. Without element types there are no
            // relationship names to query.
            if (currentAction != "add" && docElemList.Count > 0)
            {
                aml.Append("<Item type=\"");
                aml.Append(docTypeName);
                aml.Append("\" action=\"get\" id=\"");
                aml.Append(itemId);
                aml.Append("\" select=\"id\" ><Relationships>");

                // Each element type name is used as a relationship type under the document item,
                // and so is each property type name. This requests every element row and every
                // property value of the item.
                foreach (DocElementInline docElem in docElemList)
                {
                    aml.Append("<Item type=\"");
                    aml.Append(docElem.name);
                    aml.Append("\" action=\"get\" select=\""
                                    + "reference_id, parent_reference_id, sort_order, bound_item_id, bound_item_config_id, tracking_mode\" />");

                    for (int i = 0; i < docElem.properties.Count; i++)
                    {
                        aml.Append("<Item type=\"");
                        aml.Append(docElem.properties[i].name);
                        aml.Append("\" action=\"get\" select=\"element_reference_id, value, cmf_style\" />");
                    }
                }

                aml.Append("</Relationships></Item>");
            }

            // A view's label method is requested by id only when one is set. LoadItems reads its
            // name back by the same id.
            foreach (var viewMetaData in viewsMetaData)
            {
                if (!string.IsNullOrWhiteSpace(viewMetaData.labelMethod))
                {
                    aml.Append("<Item type=\"Method\" id=\"");
                    aml.Append(viewMetaData.labelMethod);
                    aml.Append("\" action=\"get\" select=\"name\"/>");
                }
            }
            AppendStylesToAml(aml, viewsMetaData);


            aml.Append("</AML>");
            return aml.ToString();
        }

        /// <summary>
        /// Fill List of Root item
        /// </summary>
        /// <param name="docElementTypes">list of known content element type</param>
        /// <param name="rootItems">list of root doc element types</param>
        /// <param name="tableItems">list of doc element properties</param>
        /// <param name="rootItem">item that will be filled</param>
        /// <param name="docElementCollection">data store</param>
        private static void GenerateRootItems(List<DocumentElementType> docElementTypes, List<DocElementInline> rootItems, List<TableItemType> tableItems, TreeItemModel rootItem, DocElementCollection docElementCollection, DataStore dataStore)
        {
            // The root's type list is rebuilt from the root types passed in. The root itself is
            // stored under its id before any of its children.
            rootItem.docElementTypes = new List<DocElement>();
            dataStore.treeItemCollection[rootItem.id] = rootItem;
            // iterating over root element types
            for (int i = 0; i < rootItems.Count; i++)
            {
                // Each root element type is looked up in the collection built by
                // GenerateDocElementTypes. The tree items therefore carry that DocElement, with
                // its property list and child types.
                var rootDocElementType = docElementCollection[rootItems[i].id];

                // filtering content element types in order to find all element types that have current document elementType (rootDocElementType)
                List<DocumentElementType> docElements = docElementTypes.Where(element => element.type == rootDocElementType.name).ToList();
                // Root-level elements of one type are sorted by sort order before they become
                // children of the root.
                docElements.Sort(new DocElementComparer());

                // iterating over all found types (Requirements.Document[1..*])
                for (int j = 0; j < docElements.Count; j++)
                {
                    var currentDocElement = docElements[j];
                    // A root-level item is its own rootItemId and has parentId root. A missing
                    // sort order (-1) is replaced by 128: sort orders 3, -1 and 5 become 3, 128
                    // and 5 on the tree items. The child list order comes from the earlier sort,
                    // where -1 came first.
                    TreeItemModel element = new TreeItemModel
                    {
                        id = currentDocElement.id,
                        documentElementType = rootDocElementType,
                        documentElementTypeId = rootDocElementType.id,
                        rootItemId = currentDocElement.id,
                        parentId = "root",
                        relatedId = currentDocElement.relatedId,
                        sortOrder = currentDocElement.sortOrder > -1 ? currentDocElement.sortOrder : 128,
                        boundItemId = currentDocElement.boundItemId,
                        boundItemConfigId = currentDocElement.boundItemConfigId
                    };
                    // Property values belong to this element when their element_reference_id
                    // equals the element's reference id. Each value becomes a table item that is
                    // stored in the data store under its own id and listed on the tree item.
                    var items = GenerateTableItemsForTreeItem(tableItems.Where(element => element.relatedId == currentDocElement.relatedId).ToList(), element, rootDocElementType);
                    foreach (var item in items)
                    {
                        element.tableItemIds.Add(item.tableItemId);
                        dataStore.tableItemCollection[item.tableItemId] = item;
                    }
                    dataStore.treeItemCollection[element.id] = element;

                    // adds Requirement.Document
                    rootItem.childrenIds.Add(element.id);
                }

                // adds Requirements.Document
                rootItem.docElementTypes.Add(rootDocElementType);
            }
        }

		/// <summary>
		/// Fill models
		/// </summary>
		/// <param name="root">root of tree</param>
		/// <param name="docElemList">list of known document element types</param>
		/// <param name="docElements">list of known document element</param>
		/// <param name="tableItems">list of doc element properties</param>
		/// <param name="docElementCollection">data store</param>
		private static void GenerateTree(TreeItemModel root, List<DocElementInline> docElemList, List<DocumentElementType> docElements, List<TableItemType> tableItems, DocElementCollection docElementCollection, DataStore dataStore)
        {
            // using stack in order to eliminate recursion
			Stack<TreeItemModel> treeStack = new Stack<TreeItemModel>();
            // The root's children come from dataStore.getDocElementChildren, which runs after
            // GenerateRootItems has stored them. Each child's subtree is then walked depth-first
            // with an explicit stack.
            var children = dataStore.getDocElementChildren(root, false);

			// iterating over TreeRoot.Children
			for (int j = 0; j < children.Count; j++)
            {
                var currentChild = children[j];
                // currentChild is the top-level ancestor of every node popped in the inner loop,
                // so its id is passed down as the root id of all its descendants.
                treeStack.Push(currentChild);

                // iterating over all children
                while (treeStack.Count > 0)
                {
                    var currentNode = treeStack.Pop();
                    // The update must come before asking for children, because UpdateTreeItem is
                    // what adds this node's children to its childrenIds and to the tree item
                    // collection.
                    UpdateTreeItem(currentNode, docElemList, docElements, currentChild.id, tableItems, docElementCollection, dataStore);
                    foreach(var child in dataStore.getDocElementChildren(currentNode, false))
                    {
                        treeStack.Push(child);
                    }
                }
            }
        }

        /// <summary>
        /// Update current tree item
        /// </summary>
        /// <param name="currentTreeItem">element of tree</param>
        /// <param name="docElemList">list of known document element types</param>
        /// <param name="docElements">list of known document element</param>
        /// <param name="rootId">root element id</param>
        /// <param name="tableItems">list of doc element properties</param>
        /// <param name="docElementCollection">data store</param>
		private static void UpdateTreeItem(TreeItemModel currentTreeItem, List<DocElementInline> docElemList, List<DocumentElementType> docElements, string rootId, List<TableItemType> tableItems, DocElementCollection docElementCollection, DataStore dataStore)
        {
            // filtering all element types findind the ones that have current document element (currentTreeItem)
            var children = docElemList.Where(element => element.parentId == currentTreeItem.documentElementType.id).ToList();

            // iterating ovev all found element types (Chapter, Annotation, Image)
            for (int k = 0; k < children.Count; k++)
            {
                // Child element types are those whose parent is this node's element type. For each
                // one, the stored elements of that type whose parent_reference_id equals this
                // node's reference id become child items.
                var currentDocElementType = docElementCollection[children[k].id];

                // filtering content element types in order to find all element items that have current document elementType (currentDocElementType)
                var actualDocElements = docElements.Where(element => element.type == currentDocElementType.name && element.parentRelId == currentTreeItem.relatedId).ToList();
                // Elements of one child type are sorted by sort order; elements with -1 come
                // first.
                actualDocElements.Sort(new DocElementComparer());
                var items = GenerateTreeItemsByDocElementType(actualDocElements, currentDocElementType, tableItems, currentTreeItem, rootId, dataStore);

                // adding new found item
                foreach(var item in items)
                {
                    // Children are listed by type first, then by sort order within each type. With
                    // child types Chapter and Image, all Chapter items come before all Image
                    // items, whatever their sort orders.
                    currentTreeItem.childrenIds.Add(item.id);
                    dataStore.treeItemCollection[item.id] = item;
                }
            }
        }

        /// <summary>
        /// Generate tree items by document element type
        /// </summary>
        /// <param name="docElements">list of known document element</param>
        /// <param name="currentDocElementType">current document element type</param>
        /// <param name="tableItems">list of doc element properties</param>
        /// <param name="parentItem">parent tree item</param>
        /// <param name="rootId">id of parent root element</param>
        /// <param name="dataStore">data store</param>
		private static List<TreeItemModel> GenerateTreeItemsByDocElementType(List<DocumentElementType> docElements, DocElement currentDocElementType, List<TableItemType> tableItems,
			TreeItemModel parentItem, string rootId, DataStore dataStore)
        {
            // Builds one tree item per element, in the order given, and stores each element's
            // property values in the data store. The tree items themselves are returned, and the
            // caller stores and links them.
            List<TreeItemModel> result = new List<TreeItemModel>();
            // iterating over all found DocumentElement type (Requirements.Document[1,2,..3.*])
            foreach (var currentDocElement in docElements)
            {
                // Unlike root-level items, the sort order is copied as is, so a missing value
                // stays -1. parentRelId is set only on these non-root items.
                TreeItemModel element = new TreeItemModel
                {
                    id = currentDocElement.id,
                    documentElementType = currentDocElementType,
                    documentElementTypeId = currentDocElementType.id,
                    rootItemId = rootId,
                    parentId = parentItem.id,
                    relatedId = currentDocElement.relatedId,
                    parentRelId = currentDocElement.parentRelId,
                    sortOrder = currentDocElement.sortOrder,
                    boundItemId = currentDocElement.boundItemId,
                    boundItemConfigId = currentDocElement.boundItemConfigId,
                };

                // Values are matched to the element by reference id, the same way as for
                // root-level items.
                var items = GenerateTableItemsForTreeItem(tableItems.Where(element => element.relatedId == currentDocElement.relatedId).ToList(), element, currentDocElementType);
                foreach (var item in items)
                {
                    dataStore.tableItemCollection[item.tableItemId] = item;
                    element.tableItemIds.Add(item.tableItemId);
                }

                result.Add(element);
            }
            return result;
        }

        /// <summary>
        /// Generate new table row
        /// </summary>
        /// <param name="items">properties for row</param>
        /// <param name="treeItem">parent tree item for new row</param>
        /// <param name="currentDocElementType">current document element type</param>
		private static List<TableItemModel> GenerateTableItemsForTreeItem(List<TableItemType> items, TreeItemModel treeItem, DocElement currentDocElementType)
        {
            // Turns the property values of one element into the cells of its row, each linked back
            // to the tree item by its id.
            List<TableItemModel> result = new List<TableItemModel>();
            foreach (var currentProperty in items)
            {
                TableItemModel element = new TableItemModel
                {
                    value = currentProperty.value,
                    tableItemId = currentProperty.id,
                    isEmpty = false,
                    treeItemId = treeItem.id,
                    elementReferenceId = currentProperty.relatedId,
                    cmfStyle = currentProperty.cmfStyle
                };
                // The property type is found by comparing the value's typeId with the typeIds of
                // this element type's properties. Only a single exact match fills the property
                // fields. With no match or several, the cell has no property and keeps its default
                // sort order.
                var properties = currentDocElementType.properties.Where(element => element.typeId == currentProperty.typeId).ToList();

                if (properties.Count == 1)
                {
                    var property = properties[0];
                    element.propertyId = property.id;
                    element.propertyName = property.name;
                    element.propertyTypeId = property.typeId;
                    element.property = property;
                    element.sortOrder = property.sortOrder;
                }

                result.Add(element);
            }
            // Cells are sorted by their property's sort order.
            result.Sort(new TableItemTypeComparer());

            return result;
        }

            /// <summary>
        /// Generate doc element type collection
        /// </summary>
        /// <param name="docElemTypeList">list of known document element types</param>
        /// <returns>doc element type collection</returns>
        private static DocElementCollection GenerateDocElementTypes(List<DocElementInline> docElemTypeList)
        {
            // Root types are those with an empty parent, and only the first of them is used. The
            // collection holds that root plus every type reachable from it through parent links.
            // Types under any other root are left out, and with no root type the collection stays
            // empty.
            var rootItems = docElemTypeList.Where(element => string.IsNullOrEmpty(element.parentId)).ToList();
            Stack<StackItem> stack = new Stack<StackItem>();

            DocElementCollection collection = new DocElementCollection();
            if (rootItems.Count > 0)
            {
                // first node is always root doc element type
                var root = rootItems[0];

                // filling root in order to iterate only over children on root type
                var rootIntermediate = new DocElement();
                // The root copy takes no sort order, while every child copy below does.
                rootIntermediate.name = root.name;
                rootIntermediate.id = root.id;
                rootIntermediate.propertyIds = new List<string>();
                rootIntermediate.properties = root.properties;
                rootIntermediate.parentId = root.parentId;
                foreach (var property in root.properties)
                {
                    rootIntermediate.propertyIds.Add(property.id);
                }

                collection.Add(rootIntermediate);

                // Each stack entry pairs a source type with its copy, so children found for the
                // source type are attached to the right copy.
                stack.Push(new StackItem { type = root, element = rootIntermediate });

                // iterating over child doc element types
                while (stack.Count > 0)
                {
                    StackItem currentStackItem = stack.Pop();
                    var type = currentStackItem.type;
                    var element = currentStackItem.element;

                    // filtering doc element types by current parent id
                    var elements = docElemTypeList.Where(element => element.parentId == type.id).ToList();
                    foreach (var currElement in elements)
                    {
                        DocElement docElement = new DocElement();
                        docElement.name = currElement.name;
                        docElement.id = currElement.id;
                        docElement.propertyIds = new List<string>();
                        docElement.sortOrder = currElement.sortOrder;
                        docElement.properties = currElement.properties;
                        docElement.parentId = currElement.parentId;
                        foreach (var property in currElement.properties)
                        {
                            docElement.propertyIds.Add(property.id);
                        }

                        collection.Add(docElement);

                        element.children.Add(docElement);

                        stack.Push(new StackItem { type = currElement, element = docElement });
                    }
                }
            }

            return collection;
        }
        /// <summary>
        /// Flattens the property types of every element type into one list, in element type order.
        /// </summary>
        private static List<DocElementProperty> GeneratePropertyTypeList(List<DocElementInline> docElemTypeList)
        {
            return docElemTypeList.SelectMany(docElement => docElement.properties).ToList();
        }
        /// <summary>
        /// Runs the meta query for the content type and all views in one request. It turns the
        /// element types into models and builds one ViewMetaData per view from that view's columns,
        /// tree rows and header row.
        /// </summary>
        private MetaData2 GetMetaData(string docTypeId, List<View> views)
        {
            var xmldom = GetMetaAml(docTypeId, views);
            var elementItemNodes = GenerateDocElements(xmldom);
            var viewsMetaData = new List<ViewMetaData>();
            foreach(var view in views)
            {

                // Every lookup for a view selects the cmf_TabularView item with that view's id. A
                // view with no columns yields an empty column list.
                var columnNodes = xmldom.SelectNodes($"Result/Item[@type=\"cmf_TabularView\" and @id='{view.id}']/Relationships/Item[@type=\"cmf_TabularViewColumn\"]");
                var treeNodes = xmldom.SelectNodes($"Result/Item[@type=\"cmf_TabularView\" and @id='{view.id}']/Relationships/Item[@type=\"cmf_TabularViewTree\"]");
                var columnGroupNodes = xmldom.SelectSingleNode($"Result/Item[@type=\"cmf_TabularView\" and @id='{view.id}']/Relationships/Item[@type=\"cmf_TabularViewHeaderRows\"]");
                var spreadSheetViewNode = xmldom.SelectSingleNode($"Result/Item[@type=\"cmf_TabularView\" and @id='{view.id}']");

                var spreadSheetColumns = GenerateSpreadSheetColumns(columnNodes);
                var spreadSheetTreeData = GenerateSpreadSheetTree(treeNodes);
                // Column groups need the sorted column list, so the columns are built first.
                var spreadsheetColumnGroups = GenerateSpreadsheetColumnGroups(columnGroupNodes, spreadSheetColumns);
                var defaultHeaderStyle = spreadSheetViewNode.SelectSingleNode("default_header_style/Item");
                // The header row's own header_style serves as the default style for its column
                // groups. Without a header row this stays null.
                var defaultGropStyle = columnGroupNodes?.SelectSingleNode(".//Item[@type=\"cmf_TabularViewHeaderRow\"]/header_style/Item");

                viewsMetaData.Add(new ViewMetaData
                {
                    id = view.id,
                    labelMethod = QmsUtils.getItemProperty(spreadSheetViewNode, "tree_label_method"),
                    defaultHealderStyle = QmsUtils.GetCmfStyleFromAmlNode(defaultHeaderStyle),
                    defaultColumnGroupsStyle = QmsUtils.GetCmfStyleFromAmlNode(defaultGropStyle),
                    gridBorderColor = QmsUtils.getItemProperty(spreadSheetViewNode, "grid_border_color"),
                    spreadsheetColumns = spreadSheetColumns,
                    spreadsheetTree = spreadSheetTreeData,
                    spreadsheetColumnGroups = spreadsheetColumnGroups,
                    docTypeId = view.docTypeId,
                    itemId = view.itemId,
                    name = view.name,
                });


            }
            return new MetaData2
            {
                elementTypes = elementItemNodes,
                viewMetaData = viewsMetaData
            };
        }
        /// <summary>
        /// Loads the stored rows and deltas, builds the tree into the data store, and returns its
        /// root, whose id is root in every case.
        /// </summary>
        private TreeItemModel GetDocTypeData(List<DocElementInline> docElemTypeList, string itemId, DocElementCollection docElementCollection, string xml, List<ViewMetaData> viewMetaData, DataStore dataStore)
        {
            var loadItemsResult = LoadItems(docElemTypeList, itemId, xml, viewMetaData);
            var docElementTypes = loadItemsResult.elementItems;
            var tableItems = loadItemsResult.propertiesItems;

            TreeItemModel rootTreeItem = new TreeItemModel
            {
                id = "root"
            };

            // The root's title and text come from the linked item type name of the content type,
            // which every element type carries.
            if (docElemTypeList.Count > 0)
            {
                rootTreeItem.text = docElemTypeList[0].docTypeName;
                rootTreeItem.id = "root";
                rootTreeItem.title = docElemTypeList[0].docTypeName;

                // Root element types are the ones with an empty parent. GenerateRootItems attaches
                // their stored elements to the root, and GenerateTree then fills the levels below,
                // so the two calls must run in this order.
                var docElements = docElemTypeList.Where(element => string.IsNullOrEmpty(element.parentId)).ToList();
                // root node could not be empty, we need to walk across its children
                if (docElements.Count > 0)
                    {
                    // filling root node (Requirements.Document)
                    GenerateRootItems(docElementTypes, docElements, tableItems, rootTreeItem, docElementCollection, dataStore);

                    // filling tree with modules (every tree item content requirements.Document element)
                    GenerateTree(rootTreeItem, docElemTypeList, docElementTypes, tableItems, docElementCollection, dataStore);
                    }
            }

            return rootTreeItem;
        }

        /// <summary>
        /// Reads every cmf_ElementType of the content type from the meta result into a model with
        /// its properties. The item type name is the name attribute of the content type's
        /// linked_item_type, and every element type shares it.
        /// </summary>
        private static List<DocElementInline> GenerateDocElements(XmlDocument xmldom)
        {
            var docTypeNames = xmldom.SelectSingleNode("Result/Item[@type='cmf_ContentType']/linked_item_type");
            var docTypeName = docTypeNames.getAttribute("name");
            var elementTypeNodes = xmldom.SelectNodes("Result/Item[@type='cmf_ContentType']/Relationships/Item[@type='cmf_ElementType']");
           
            List<DocElementInline> result = new List<DocElementInline>();
            for (int i = 0; i < elementTypeNodes.Count; i++)
            {
                var propertyNodes = elementTypeNodes[i].SelectNodes("Relationships/Item[@type='cmf_PropertyType']");

                List<DocElementProperty> properties = GenerateProperties(propertyNodes, elementTypeNodes[i].getAttribute("id"));

                var elementNodeId = elementTypeNodes[i].getAttribute("id");
                // name comes from keyed_name. GenerateAmlForItems uses it as a relationship type
                // name, and tree building matches the type attribute of element rows against it.
                DocElementInline docElement = new DocElementInline
                {
                    id = elementNodeId,
                    parentId = QmsUtils.getItemProperty(elementTypeNodes[i], "parent"),
                    name = QmsUtils.getItemProperty(elementTypeNodes[i], "keyed_name"),
                    docTypeName = docTypeName,
                    properties = properties
                };

                result.Add(docElement);
            }
            return result;
        }

        /// <summary>
        /// Reads the computed properties of one property type. Each keeps the keyed names of the
        /// properties it depends on, taken from its dependency rows' related_id. A computed
        /// property without an on_client_compute_method node is dropped.
        /// </summary>
        private static Collection<ComputedProperty> GenerateComputedProperties(XmlNode propertyNode)
        {
            var result = new Collection<ComputedProperty>();
            var computedPropertyNodes = propertyNode.SelectNodes("Relationships/Item[@type='cmf_ComputedProperty']");
            for (int i = 0; i < computedPropertyNodes.Count; i++)
            {
                var computedPropertiesDependedOnNodes = computedPropertyNodes[i].SelectNodes("Relationships/Item[@type='cmf_ComputedPropertyDependency']/related_id");
                var relatedPropertiesDependedOnThis = new Collection<string>();
                for (int j = 0; j < computedPropertiesDependedOnNodes.Count; j++)
                {
                    var propertyName = computedPropertiesDependedOnNodes[j].getAttribute("keyed_name");
                    if (propertyName != null)
                    {
                        relatedPropertiesDependedOnThis.Add(propertyName);
                    }
                }

                var methodNode = computedPropertyNodes[i].SelectSingleNode("on_client_compute_method");
                if (methodNode != null)
                {
                    result.Add(new ComputedProperty(relatedPropertiesDependedOnThis)
                    {
                        method = methodNode.getAttribute("keyed_name")
                    });
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the property models of one element type. An empty sort_order keeps the model's
        /// default sort order. typeId comes from generated_type, so stored values can be matched to
        /// their property through their rows' typeId attribute.
        /// </summary>
        private static List<DocElementProperty> GenerateProperties(XmlNodeList propertyNodes, string docElementTypeId)
        {
            List<DocElementProperty> result = new List<DocElementProperty>();
            for (int j = 0; j < propertyNodes.Count; j++)
            {
                var propertyNodeId = propertyNodes[j].getAttribute("id");
                DocElementProperty property = new DocElementProperty(GenerateComputedProperties(propertyNodes[j]))
                {
                    id = propertyNodeId,
                    name = QmsUtils.getItemProperty(propertyNodes[j], "keyed_name"),
                    dataType = QmsUtils.getItemProperty(propertyNodes[j], "data_type")
                };

                var sortOrderValue = QmsUtils.getItemProperty(propertyNodes[j], "sort_order");
                if (!string.IsNullOrEmpty(sortOrderValue))
                {
                    property.sortOrder = int.Parse(sortOrderValue, CultureInfo.InvariantCulture);
                }
                property.typeId = QmsUtils.getItemProperty(propertyNodes[j], "generated_type");
                property.documentElementId = docElementTypeId;
                result.Add(property);
            }

            return result;
        }
        /// <summary>
        /// Builds one AML batch: a get of the content type with its element types, property types,
        /// computed properties and bindings, then a get of each view. Each appended part begins by
        /// closing the id attribute opened just before it, so the id must sit between the opening
        /// text and that part.
        /// </summary>
        private static string GenerateMetaAml(string docTypeId, List<View> views)
        {
            var aml = new StringBuilder("<AML>");
            aml.Append("<Item type='cmf_ContentType' id='");
            aml.Append(docTypeId);
            aml.Append(MetaAmlPart);

            foreach (var view in views)
            {
                aml.Append("<Item type='cmf_TabularView' action='get' id='");
                aml.Append(view.id);
                aml.Append(MetaCurrentViewAmlPart);
            }
            aml.Append("</AML>");
            return aml.ToString();
        }
        /// <summary>
        /// Inverts the computed property dependencies. For each property with a compute method,
        /// that method is added to the computedMethods of the first property in the list carrying
        /// each depended-on name. Example: if total uses calcTotal and depends on price and qty,
        /// then price and qty each get calcTotal. Names with no match are skipped, and with
        /// duplicate names only the first match gets the method.
        /// </summary>
        private static void MapComputedProperties(List<DocElementProperty> propertyTypeList)
        {
            foreach (var property in propertyTypeList)
            {
                var computedProperties = property.computedProperty;
                foreach (var prop in computedProperties)
                {
                    var computedMethod = prop.method;
                    var relatedProperties = prop.relatedProperties;
                    foreach (var related in relatedProperties)
                    {
                        var name = related;
                        var foundProperties = propertyTypeList.Where(element => element.name == name).ToList();
                        if (foundProperties.Count > 0)
                        {
                            foundProperties[0].computedMethods.Add(computedMethod);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get meta information about content type being processed
        /// </summary>
        /// <param name="docTypeId">id of content type</param>
        /// <returns>XmlDocument that holds information about content type</returns>
        /// <exception cref="XmlException"></exception>
        private XmlDocument GetMetaAml(string docTypeId, List<View> views)
        {
            // The meta batch is sent in one call. Only its Result element is kept in a new
            // document, so callers can use paths starting with Result.
            var aml = GenerateMetaAml(docTypeId, views);
            var results = aras.applyAML(aml);
            var resultsXml = aras.newXMLDocument();
            resultsXml.LoadXml(results.dom.SelectSingleNode("//Result").OuterXml);
            return resultsXml;
        }

        /// <summary>
        /// Builds the full metadata and content tree for the given views, filling dataStore along
        /// the way. The content type and item ids are taken from the first view and used for every
        /// view. An empty view list returns null and sends no request.
        /// </summary>
        public MetaData LoadMetaData(List<View> views, DataStore dataStore)
        {
            if (views.Count > 0)
            {
                var docTypeId = views[0].docTypeId;
                var itemId = views[0].itemId;

                var metaAml = GetMetaData(docTypeId, views);
                var docElemTypeList = metaAml.elementTypes;
                // The type collection must exist before the tree is built, because tree items take
                // their element types from it.
                var docElementCollection = GenerateDocElementTypes(docElemTypeList);
                var rootItem = GetDocTypeData(docElemTypeList, itemId, docElementCollection, this.baseXml, metaAml.viewMetaData, dataStore);

                var propertyTypeList = GeneratePropertyTypeList(docElemTypeList);
                // Mapping the computed property dependencies runs last, on the flattened property
                // list.
                MapComputedProperties(propertyTypeList);
                return new MetaData
                {
                    rootItem = rootItem,
                    docElementTypes = docElementCollection,
                    viewsData = metaAml.viewMetaData,
                    docTypeId = docTypeId,
                    itemId = itemId,
                    docElemTypeList = docElemTypeList,
                    propertyTypeList = propertyTypeList,
                };
            }

            return null;
        }
    }
}

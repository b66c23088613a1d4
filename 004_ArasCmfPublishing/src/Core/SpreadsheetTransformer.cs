/*
 * Prepares a loaded metadata model for spreadsheet display by applying one named view's column
 * settings to the document element types and their properties. transformToSpreadsheet runs the
 * steps in a fixed order. It builds a property lookup by id, then copies view column settings onto
 * properties and derives each element type's visibility, sort order, icon and group. It then
 * groups the visible types, copies the view's label method onto the root item, renumbers the view
 * columns and builds the header column groups. The steps mutate the MetaData and ViewMetaData
 * objects passed in and share property instances through the lookup, so later steps see every
 * change made by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Cmf.Publishing.Core;

internal class SpreadsheetTransformer
{
    /// <summary>
    /// Orders properties by ascending columnOrder only; equal orders compare as 0, and List.Sort is
    /// not stable, so properties with equal order may end up in either sequence.
    /// </summary>
    class DocumentElementPropertyComparer : IComparer<DocElementProperty>
    {
        public int Compare(DocElementProperty? a, DocElementProperty? b)
        {
            // A null on either side throws instead of sorting nulls first, so every property list
            // passed to Sort must be free of nulls.
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));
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
    /// For every element type, each property is matched against the view's columns. A match makes
    /// the property displayed and copies the column's editor, label, width and order settings onto
    /// it; a property with no column is hidden. The type is visible only if at least one of its
    /// properties matched. After all types are updated, the group structure stored on the view is
    /// rebuilt from these results.
    /// </summary>
    private static void updateDocElementTypes(MetaData globalData, ViewMetaData view, Dictionary<string, DocElementProperty> propertyTypeList)
    {
        List<SpreadSheetColumn> spreadsheetColumns = view.spreadsheetColumns;
        Dictionary<string, TreeData> spreadsheetTree = view.spreadsheetTree;
        for (int i = 0; i < globalData.docElementTypes.Count; i++)
        {
            DocElement currentElementType = globalData.docElementTypes[i];
            int currentPropertyCount = 0;
            for (int j = 0; j < currentElementType.properties.Count; j++)
            {
                DocElementProperty currentProperty = currentElementType.properties[j];
                // A column matches a property either through its main propertyId or its
                // additPropertyId; when several columns match, only the first in the view's column
                // order is used.
                var columns = spreadsheetColumns.Where(element => element.propertyId == currentProperty.id || element.additPropertyId == currentProperty.id).ToList();
                if (columns.Count > 0)
                {
                    SpreadSheetColumn viewColumn = columns[0];
                    currentProperty.additPropertyId = viewColumn.additPropertyId;
                    currentProperty.display = true;
                    // The property counts as additional only when it was matched through the
                    // column's additPropertyId rather than its main propertyId.
                    currentProperty.isAdditional = viewColumn.additPropertyId == currentProperty.id;
                    currentProperty.editorType = viewColumn.editorType;
                    currentProperty.editorDataSourceList = viewColumn.editorDataSourceList;
                    currentProperty.editorDataSourceMethod = viewColumn.editorDataSourceMethod;
                    currentProperty.editorHeader1 = viewColumn.editorHeader1;
                    currentProperty.editorHeader1Width = viewColumn.editorHeader1Width;
                    currentProperty.editorHeader2 = viewColumn.editorHeader2;
                    currentProperty.editorHeader2Width = viewColumn.editorHeader2Width;
                    currentProperty.datePattern = viewColumn.datePattern;
                    currentProperty.label = viewColumn.label;
                    currentProperty.columnOrder = viewColumn.columnOrder;
                    currentProperty.initialWidth = viewColumn.initialWidth;
                    currentProperty.additParentPropertyId = viewColumn.additParentPropertyId;
                    // The group id is recomputed for each matched property, so for a type with
                    // several displayed properties the value from the last matched property is the
                    // one kept.
                    currentElementType.groupId = getGroupId(currentElementType, currentProperty, viewColumn, globalData, spreadsheetColumns);
                    currentPropertyCount++;
                }
                else
                {
                    currentProperty.display = false;
                }
            }
            // Sorting happens after columnOrder was copied, so displayed properties follow view
            // order; hidden properties keep whatever columnOrder they already had and are sorted
            // in among them.
            currentElementType.properties.Sort(new DocumentElementPropertyComparer());
            bool iconPathFound = spreadsheetTree.TryGetValue(currentElementType.id, out TreeData? treeItem);
            currentElementType.visible = currentPropertyCount > 0;
            if (currentPropertyCount > 0)
            {
                // Because the list was just sorted, the first displayed property has the lowest
                // column order, and its order and additional flag become the element type's own.
                List<DocElementProperty> sortingList = currentElementType.properties.Where(element => element.display).ToList();
                currentElementType.sortOrder = sortingList[0].columnOrder;
                currentElementType.isAdditional = sortingList[0].isAdditional;
            }
            // The icon comes from the view's tree entry keyed by the element type id; types
            // without an entry get a null icon.
            currentElementType.iconPath = iconPathFound ? treeItem?.icon : null;
        }
        view.groupElementTypes = getGroupColumnCollection(globalData, propertyTypeList);
    }

    /// <summary>
    /// Decides which property columns each element type shows inside its group. A group with one
    /// child reuses that child's own property ids, and the same list instance is shared. For larger
    /// groups, the union of the members' properties is sorted by column order, and each child
    /// receives the properties it owns plus every non-dependent property of the group. A dependent
    /// property is one that has an additParentPropertyId.
    /// </summary>
    private static List<GroupDocElementType> getGroupColumnCollection(MetaData globalData, Dictionary<string, DocElementProperty> propertyTypeList)
    {
        List<GroupDocElementType> groupColumnCollection = generateGroupColumnCollection(globalData);

        for (int i = 0; i < groupColumnCollection.Count; i++)
        {
            GroupDocElementType currentGroup = groupColumnCollection[i];
            if (currentGroup.children.Count == 1)
            {
                currentGroup.children[0].groupPropertyIds = currentGroup.children[0].propertyIds;
                continue;
            }
            List<DocElementProperty> groupProperties = new List<DocElementProperty>();
            for (int j = 0; j < currentGroup.propertyIds.Count; j++)
            {
                // The indexer throws KeyNotFoundException if a group property id is missing from
                // the lookup built from docElemTypeList.
                DocElementProperty groupProperty = propertyTypeList[currentGroup.propertyIds[j]];
                // The lookup returns one shared instance per id, so a property contributed by
                // several members of the group is kept once.
                if (!groupProperties.Contains(groupProperty))
                {
                    groupProperties.Add(groupProperty);
                }
            }
            groupProperties.Sort(new DocumentElementPropertyComparer());
            for (int k = 0; k < currentGroup.children.Count; k++)
            {
                var currentChildDocElem = currentGroup.children[k];
                currentChildDocElem.groupPropertyIds = [];
                for (int j = 0; j < groupProperties.Count; j++)
                {
                    // Example: group properties P1, P2 and P3 in column order, where the child
                    // owns P1 and P3 is dependent (it has an additParentPropertyId). The child
                    // gets P1 because it owns it and P2 because P2 is not dependent; P3 is left
                    // out.
                    if (currentChildDocElem.propertyIds.IndexOf(groupProperties[j].id) >= 0)
                    {
                        currentChildDocElem.groupPropertyIds.Add(groupProperties[j].id);
                    }
                    else if (string.IsNullOrEmpty(groupProperties[j].additParentPropertyId))
                    {
                        currentChildDocElem.groupPropertyIds.Add(groupProperties[j].id);
                    }
                }
            }
        }
        return groupColumnCollection;
    }

    /// <summary>
    /// Builds one group for each distinct groupId among the visible element types. Groups appear in
    /// order of first occurrence, and each group gathers its member types and all of their
    /// displayed property ids. The property id list can hold repeats; getGroupColumnCollection
    /// removes them.
    /// </summary>
    private static List<GroupDocElementType> generateGroupColumnCollection(MetaData globalData)
    {
        List<GroupDocElementType> groupColumnCollection = [];
        List<DocElement> visibleDocElemTypes = globalData.docElementTypes.Where(element => element.visible).ToList();
        for (int i = 0; i < visibleDocElemTypes.Count; i++)
        {
            DocElement currentElement = visibleDocElemTypes[i];
            var propertyIds = currentElement.properties.Where(element => element.display).Select(prop => prop.id).ToList();
            // An existing group with this id is reused, so types sharing a groupId collect under
            // one entry instead of creating duplicates.
            var groupElementTypeDefinitions = groupColumnCollection.Where(element => element.id == currentElement.groupId).ToList();
            GroupDocElementType groupElement;
            if (groupElementTypeDefinitions.Count > 0)
            {
                groupElement = groupElementTypeDefinitions[0];
            }
            else
            {
                groupElement = new GroupDocElementType();
            }
            groupElement.id = currentElement.groupId;
            // Only the type whose id equals the group id sets the group's sortOrder; members from
            // other types leave it unchanged.
            if (currentElement.groupId == currentElement.id)
            {
                groupElement.children.Add(currentElement);
                groupElement.sortOrder = currentElement.sortOrder;
                groupElement.propertyIds.AddRange(propertyIds);
            }
            else
            {
                groupElement.children.Add(currentElement);
                groupElement.propertyIds.AddRange(propertyIds);
            }
            // A new group is appended only after it is filled; a group that already existed is
            // already in the list.
            if (groupElementTypeDefinitions.Count <= 0)
            {
                groupColumnCollection.Add(groupElement);
            }
        }
        return groupColumnCollection;
    }

    /// <summary>
    /// Additional properties are grouped under the element type that owns the property of their
    /// source column. This works in two steps. First the column whose id equals
    /// viewColumn.additSourceColumnId is found. Then the first element type having a property with
    /// that column's propertyId is taken. If either lookup fails, or the property is not
    /// additional, the type groups under its own id.
    /// </summary>
    private static string getGroupId(DocElement currentElementType, DocElementProperty currentProperty, SpreadSheetColumn viewColumn, MetaData globalData, List<SpreadSheetColumn> spreadsheetColumns)
    {
        if (currentProperty.isAdditional)
        {
            List<SpreadSheetColumn> spreadSheetColumnDefinitions = spreadsheetColumns.Where(element => element.id == viewColumn.additSourceColumnId).ToList();
            if (spreadSheetColumnDefinitions.Count > 0)
            {
                List<DocElement> additSourceDocElem = globalData.docElementTypes.Where(element => element.properties.Any(property => property.id == spreadSheetColumnDefinitions[0].propertyId)).ToList();
                if (additSourceDocElem.Count > 0)
                {
                    return additSourceDocElem[0].id;
                }
            }
        }
        return currentElementType.id;
    }

    /// <summary>
    /// Builds a property lookup keyed by property id; if two element types share an id, the one
    /// visited later overwrites the earlier entry.
    /// </summary>
    private static Dictionary<string, DocElementProperty> generatePropertyTypeList(List<DocElementInline> docElemTypeList)
    {
        Dictionary<string, DocElementProperty> propertyTypeList = new Dictionary<string, DocElementProperty>();
        for (int i = 0; i < docElemTypeList.Count; i++)
        {
            for (int j = 0; j < docElemTypeList[i].properties.Count; j++)
            {
                propertyTypeList[docElemTypeList[i].properties[j].id] = docElemTypeList[i].properties[j];
            }
        }
        return propertyTypeList;
    }

    /// <summary>
    /// Builds the header model. Each configured column group becomes an element holding its column
    /// ids, label, level, optional style and the properties of its columns. With no configured
    /// groups, a single unlabeled level-2 group holding every column is made instead. Content and
    /// header styles are then assigned directly onto the shared property instances, so element
    /// types that reference the same instances see them too.
    /// </summary>
    private static ColumnGroupCollection getColumnGroupCollection(Dictionary<string, DocElementProperty> propertyTypeList, ViewMetaData spreadsheetView)
    {
        ColumnGroupCollection columnGroupCollection = new ColumnGroupCollection();
        columnGroupCollection.DefaultColumnGroupStyle = spreadsheetView.defaultColumnGroupsStyle;
        columnGroupCollection.DefaultHeaderStyle = spreadsheetView.defaultHealderStyle;
        columnGroupCollection.GridBorderColor = spreadsheetView.gridBorderColor;
        // create the header merging
        for (int i = 0; i < spreadsheetView.spreadsheetColumnGroups.Count; i++)
        {
            ColumnGroupElement newCGE = new ColumnGroupElement(spreadsheetView.spreadsheetColumnGroups[i].columnIds);
            newCGE.id = spreadsheetView.spreadsheetColumnGroups[i].id;
            newCGE.label = spreadsheetView.spreadsheetColumnGroups[i].label;
            newCGE.level = spreadsheetView.spreadsheetColumnGroups[i].level;
            // A style is applied only when a style id is set and exists in cmfStyles; otherwise
            // the group keeps its default style.
            if (!string.IsNullOrEmpty(spreadsheetView.spreadsheetColumnGroups[i].styleId) && spreadsheetView.cmfStyles.TryGetValue(spreadsheetView.spreadsheetColumnGroups[i].styleId, out CmfStyle currentGroupStyle))
            {
                newCGE.columnGroupStyle = currentGroupStyle;
            }
            for (int j = 0; j < spreadsheetView.spreadsheetColumnGroups[i].columnIds.Count; j++)
            {
                // Column ids with no matching view column are skipped, but a matched column whose
                // propertyId is absent from the lookup makes the indexer throw.
                List<SpreadSheetColumn> groupSheetcolumns = [.. spreadsheetView.spreadsheetColumns.Where(element => element.id == spreadsheetView.spreadsheetColumnGroups[i].columnIds[j])];
                if (groupSheetcolumns.Count > 0)
                {
                    newCGE.addProperty(propertyTypeList[groupSheetcolumns[0].propertyId]);
                }
            }
            columnGroupCollection.ColumnGroups.Add(newCGE);
        }

        // Level 2 is the level StoreFormatTransformer reads when it places cells, so this fallback
        // keeps every column available for grid filling.
        if (spreadsheetView.spreadsheetColumnGroups.Count == 0)
        {
            ColumnGroupElement newCGE = new ColumnGroupElement();
            newCGE.label = string.Empty;
            for (int i = 0; i < spreadsheetView.spreadsheetColumns.Count; i++)
            {
                newCGE.columnIds.Add(spreadsheetView.spreadsheetColumns[i].id);
                List<SpreadSheetColumn> groupSheetcolumns = [.. spreadsheetView.spreadsheetColumns.Where(element => element.id == spreadsheetView.spreadsheetColumns[i].id)];
                if (groupSheetcolumns.Count > 0)
                {
                    newCGE.addProperty(propertyTypeList[groupSheetcolumns[0].propertyId]);
                }
            }
            newCGE.level = 2;
            columnGroupCollection.ColumnGroups.Add(newCGE);
        }

        for (int i = 0; i < spreadsheetView.spreadsheetColumns.Count; i++)
        {
            var vc = spreadsheetView.spreadsheetColumns[i];
            // Unlike the group step above, columns whose property is not in the lookup are skipped
            // here instead of throwing.
            if (propertyTypeList.TryGetValue(vc.propertyId, out DocElementProperty property))
            {
                if (!string.IsNullOrEmpty(vc.contentStyleId) && spreadsheetView.cmfStyles.TryGetValue(vc.contentStyleId, out CmfStyle currentContentStyle))
                {
                    property.contentStyle = currentContentStyle;
                }
                if (!string.IsNullOrEmpty(vc.headerStyleId) && spreadsheetView.cmfStyles.TryGetValue(vc.headerStyleId, out CmfStyle currentHeaderStyle))
                {
                    property.headerStyle = currentHeaderStyle;
                }
            }
        }

        return columnGroupCollection;
    }

    private static void updateTree(MetaData globalData, ViewMetaData spreadsheetView)
    {
        globalData.rootItem.labelMethodName = spreadsheetView.labelMethodName;
    }

    /// <summary>
    /// Returns the same MetaData instance, changed in place, or null when no view has the given id;
    /// with several views of that id, the first is used.
    /// </summary>
    public static MetaData? transformToSpreadsheet(MetaData globalData, string spreadSheetViewId)
    {
        List<ViewMetaData> views = globalData.viewsData.Where(element => element.id == spreadSheetViewId).ToList();
        if (views.Count > 0)
        {
            ViewMetaData view = views[0];
            // The lookup is built before the element types are updated, and the updates mutate the
            // same property instances the lookup holds.
            Dictionary<string, DocElementProperty> propertyTypeList = generatePropertyTypeList(globalData.docElemTypeList);
            /*update Element Types*/
            updateDocElementTypes(globalData, view, propertyTypeList);
            updateTree(globalData, view);
            // OrderBy is stable, so columns with equal order keep their relative positions. They
            // are then renumbered densely: orders 10, 20, 20 and 35 become 0, 1, 2 and 3.
            // Properties keep the original values they copied earlier.
            view.spreadsheetColumns = view.spreadsheetColumns.OrderBy(c => c.columnOrder).ToList();
            for (int i = 0; i < view.spreadsheetColumns.Count; i++)
            {
                view.spreadsheetColumns[i].columnOrder = i;
            }
            globalData.CurrentColumnGroupCollection = getColumnGroupCollection(propertyTypeList, view);
            return globalData;
        }
        else
        {
            return null;
        }
    }
}

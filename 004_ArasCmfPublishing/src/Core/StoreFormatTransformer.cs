/*
 * Turns one root tree node and its descendants into a grid data row: a list of sub-rows, each
 * mapping property ids to table cells with row spans. First findMaxRowSpanCount sets
 * maxNodesOneType on every node, meaning the number of sub-rows it needs. Next
 * calculateTableItemsWithRowSpan and getTableItemsForCurrentNode collect a cell for every
 * displayed property. Values are taken from the DataStore, and empty cells are made with
 * Aras-generated ids where values are missing. Finally the cells are stacked into the sub-rows
 * column by column, each cell occupying the row where the previous cell ended.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aras.Cmf.Publishing.Core;


internal class StoreFormatTransformer(Aras.IOM.Innovator aras)
{
    private readonly Aras.IOM.Innovator aras = aras;

    /// <summary>
    /// The span count must be set first, because the cell collection reads each node's
    /// maxNodesOneType to size its row spans.
    /// </summary>
    public GridDataRow transformToGridRow(TreeItemModel rootNode, Collection<ColumnGroupElement> columnGroupCollection, DocElementCollection docElemCollection, DataStore dataStore)
    {
        // Set all document element's RowSpanSums
        rootNode.maxNodesOneType = findMaxRowSpanCount(rootNode, dataStore);

        // call private method for reccursively create the table items
        List<TableItemModel> tableItemList = calculateTableItemsWithRowSpan(rootNode, docElemCollection, dataStore);
        // One sub-row dictionary is created for each row the root needs; a cell is stored only in
        // its first row, and its rowSpan covers the rows below it.
        Collection<SubRowDictionary> dataCollection = createSubRowArray(rootNode.maxNodesOneType);

        // Only level-2 column groups are read, which hold the properties in leaf column order;
        // upper-level header groups do not affect cell placement.
        List<ColumnGroupElement> columnGroupsFromLevelTwo = columnGroupCollection.Where(element => element.level == 2).ToList();
        for (int i = 0; i < columnGroupsFromLevelTwo.Count; i++)
        {
            for (int j = 0; j < columnGroupsFromLevelTwo[i].properties.Count; j++)
            {
                var propertyId = columnGroupsFromLevelTwo[i].properties[j].id;
                var additionalPropertyId = columnGroupsFromLevelTwo[i].properties[j].additPropertyId;
                int currentIndex = 0;
                // Cells whose propertyId equals the column's additPropertyId are also collected,
                // but all of them are stored under the column's main propertyId.
                List<TableItemModel> allTableItemsFromCurrentDocElement = tableItemList.Where(element => element.propertyId == propertyId || (!string.IsNullOrEmpty(additionalPropertyId) && element.propertyId == additionalPropertyId)).ToList();
                for (int k = 0; k < allTableItemsFromCurrentDocElement.Count; k++)
                {
                    TableItemModel currentTableItem = allTableItemsFromCurrentDocElement[k];
                    // Placeholder cells record their tree item id as the parent node id; real
                    // value cells record it as their own node id.
                    if (allTableItemsFromCurrentDocElement[k].isEmpty)
                    {
                        currentTableItem.parentNodeId = allTableItemsFromCurrentDocElement[k].treeItemId;
                    }
                    else
                    {
                        currentTableItem.nodeId = allTableItemsFromCurrentDocElement[k].treeItemId;
                    }
                    dataCollection[currentIndex][propertyId] = currentTableItem;
                    // Cells stack downward: spans of 2 and 3 put the first cell in row 0 and the
                    // second in row 2. The spans of a column are expected to add up to at most the
                    // number of sub-rows.
                    currentIndex = currentIndex + allTableItemsFromCurrentDocElement[k].rowSpan;
                }
            }
        }
        return new GridDataRow(dataCollection) { id = rootNode.id };
    }

    /*creates generic list with length param length and row with 2 column (Key,value)*/
    private static Collection<SubRowDictionary> createSubRowArray(int length)
    {
        Collection<SubRowDictionary> subrows = [];
        for (int i = 0; i < length; i++)
        {
            subrows.Add([]);
        }
        return subrows;
    }

    /*finds all the items with different cellType and then calculate cell span inside this list.
            this algorithm is DFS basically iterates trough root node and finds all children with diffrent cell type recursively.*/
    private List<TableItemModel> calculateTableItemsWithRowSpan(TreeItemModel rootNode, DocElementCollection docElemCollection, DataStore dataStore)
    {
        // Cells for all descendant groups are gathered first. The root's own displayed property
        // values then get spans spread over the root's full row count.
        var itemsTmp = getTableItemsForCurrentNode(rootNode, docElemCollection, dataStore);
        List<TableItemModel> propertyElements = dataStore.getPropertyElements(rootNode);
        List<DocElementProperty> properties = docElemCollection[rootNode.documentElementType.id].properties;
        for (int i = 0; i < properties.Count; i++)
        {
            if (properties[i].display)
            {
                // Each displayed property is handled on its own, so a property with 2 values in a
                // 5-row root gets spans of 2 and 3.
                calculateRowSpans(propertyElements.Where(element => element.propertyId == properties[i].id).ToList(), rootNode.maxNodesOneType, "normal");
            }
        }
        itemsTmp.AddRange(propertyElements);
        return itemsTmp;
    }

    /*This function could happen that properties are ordered diffrently and this causes a bug here.
     *this would be better solution to store properties in a hash table with prop name.*/
    private List<TableItemModel> createEmptyTableItems(string propertyId, int maxNodesOneType, string mergeConfiguration, string? treeItemId)
    {
        List<TableItemModel> items = [];
        // In normal mode a single empty cell spans the whole row count; the other mode makes one
        // empty cell per row, each spanning 1.
        if (mergeConfiguration == "normal")
        {
            TableItemModel? tmp = new TableItemModel();
            tmp.propertyId = propertyId;
            tmp.rowSpan = maxNodesOneType;
            tmp.id = aras.getNewID();
            tmp.treeItemId = treeItemId;
            tmp.value = string.Empty;
            tmp.isEmpty = true;
            tmp.maxNodesOneType = maxNodesOneType;
            items.Add(tmp);
        }
        else
        {
            for (int i = 0; i < maxNodesOneType; i++)
            {
                TableItemModel tmp = new TableItemModel();
                tmp.propertyId = propertyId;
                tmp.rowSpan = 1;
                tmp.id = aras.getNewID();
                tmp.value = string.Empty;
                tmp.treeItemId = treeItemId;
                tmp.isEmpty = true;
                tmp.maxNodesOneType = 1;
                items.Add(tmp);
            }
        }
        return items;
    }

    /*this recursive function is reponsble for counting the maximum number which can a germ propagate and create.
    *Root element Children and their children and germ recursively generate other germs and needs to access all nodes*/
    private int findMaxRowSpanCount(TreeItemModel currentNode, DataStore dataStore)
    {
        // Returns the number of sub-rows a node needs. For a node with children, the child row
        // counts are added up per child groupId, and the largest total is compared with the node's
        // own value row count; the greater of the two wins. Each child's own count is stored on it
        // on the way down.
        List<TreeItemModel> childNodes = dataStore.getDocElementChildren(currentNode, true);
        /*terminate recursion*/
        if (childNodes.Count > 0)
        {
            List<RowSpanChilderNodeType> rowSpanChilderNodeTypeArray = [];
            Stack<TreeItemModel> nodeQueue = [];
            int generatedCellCount = 1;
            //push child nodes to data structure
            for (int i = childNodes.Count - 1; i >= 0; i--)
            {
                // Children are pushed in reverse, so they pop in their original order; the stack
                // is only used to iterate, and nothing further is pushed onto it.
                nodeQueue.Push(childNodes[i]);
            }

            while (nodeQueue.Count > 0)
            {
                TreeItemModel node = nodeQueue.Pop();
                if (dataStore.getDocElementChildren(node, true).Count > 0)
                {
                    // Children that have children of their own recurse; leaf children need one row
                    // for each value of their busiest displayed property.
                    generatedCellCount = findMaxRowSpanCount(node, dataStore);
                }
                else
                {
                    generatedCellCount = getValueRowCount(node, dataStore);
                }
                node.maxNodesOneType = generatedCellCount;
                // Children of the same group stack vertically, so their counts add up. Example:
                // group g1 children needing 2 and 3 rows and a group g2 child needing 4 give
                // totals of 5 and 4.
                var childrenWithSameGroupIdType = rowSpanChilderNodeTypeArray.Where(element => element.id == node.documentElementType.groupId).ToList();
                if (childrenWithSameGroupIdType.Count > 0)
                {
                    childrenWithSameGroupIdType[0].value += generatedCellCount;
                }
                else
                {
                    rowSpanChilderNodeTypeArray.Add(new RowSpanChilderNodeType() { id = node.documentElementType.groupId, value = generatedCellCount });
                }
            }
            // The earlier check makes sure at least one child was added, so Max sees a non-empty
            // sequence; in the example above, a node with 1 own row returns 5.
            return Math.Max(getValueRowCount(currentNode, dataStore), rowSpanChilderNodeTypeArray.Select(elem => elem.value).Max());
        }
        else
        {
            return getValueRowCount(currentNode, dataStore);
        }
    }

    /*a node needs one row for each value of its displayed property with the most values, so that no value gets a row span of 0*/
    private static int getValueRowCount(TreeItemModel node, DataStore dataStore)
    {
        return dataStore.getPropertyElements(node).Where(element => element.property?.display == true).GroupBy(element => element.propertyId).Select(group => group.Count()).DefaultIfEmpty(1).Max();
    }
    /*
        create for all posible child list the table items if they are empty (every Document Data Element needs)*/
    private List<TableItemModel> getTableItemsForCurrentNode(TreeItemModel currentNode, DocElementCollection docElemTypes, DataStore dataStore)
    {
        // Only normal merging is used here, so value cells share out the rows and missing values
        // become one spanning placeholder.
        var mergeConfiguration = "normal";
        List<DocElement> filteredDocElemTypes = docElemTypes[currentNode.documentElementType.id].getVisibleChildren();
        Dictionary<string, DocElement> childrenDocElementTypeHashTable = [];
        filteredDocElemTypes.ForEach(element => childrenDocElementTypeHashTable[element.id] = element); //create hashtable
        List<GroupDocElementType> groupElementTypes = dataStore.groupElementTypes;
        // Keeps only the groups whose id is a visible child type of this node's element type, in
        // dataStore.groupElementTypes order.
        groupElementTypes = groupElementTypes.Where(element => childrenDocElementTypeHashTable.ContainsKey(element.id)).ToList();
        List<TableItemModel> currentNodeTableItems = [];
        List<TreeItemModel> childDocElements = dataStore.getDocElementChildren(currentNode, true);
        for (int i = 0; i < groupElementTypes.Count; i++)
        {
            GroupDocElementType currentGroupElementType = groupElementTypes[i];
            // Children are matched by their type's groupId, so members of every type in a group
            // are handled together.
            List<TreeItemModel> itemByDocElem = childDocElements.Where(element => element.documentElementType.groupId == currentGroupElementType.id).ToList();
            DocElement currentDocElement = docElemTypes[currentGroupElementType.id];
            // A group with no children in the data still gets a placeholder tree item, so its
            // columns, and those of its descendants via recursion, receive empty cells.
            if (itemByDocElem.Count == 0)
            {
                TreeItemModel newTreeItem = new TreeItemModel();
                newTreeItem.documentElementType = currentDocElement;
                newTreeItem.documentElementTypeId = currentDocElement.id;
                newTreeItem.parentId = currentNode.id;
                itemByDocElem.Add(newTreeItem);
            }

            // If the group's items need fewer rows than the parent, spans are widened so the group
            // fills the parent's full height.
            int currentMaxSum = itemByDocElem.Aggregate(0, (pv, cv) => pv + cv.maxNodesOneType);
            if (currentMaxSum < currentNode.maxNodesOneType)
            {
                //Recalculate item by doc elem and rebalance the maxNodeOneType values
                recalculateMaxNode(itemByDocElem, currentNode.maxNodesOneType, currentMaxSum);
            }
            for (int j = 0; j < itemByDocElem.Count; j++)
            {
                TreeItemModel currentItemByDocElem = itemByDocElem[j];
                // groupPropertyIds come from the item's own type, so all members of a group fill
                // the same set of group columns.
                List<string> currentGroupPropertyIds = docElemTypes[currentItemByDocElem.documentElementTypeId].groupPropertyIds;
                for (int k = 0; k < currentGroupPropertyIds.Count; k++)
                {
                    DocElementProperty currentProperty = dataStore.getPropertyType(currentGroupPropertyIds[k]);
                    if (currentProperty.display)
                    {
                        var propertyTableItems = GetTableItemsFromTreeItem(currentItemByDocElem, currentProperty, mergeConfiguration, dataStore);
                        for (int l = 0; l < propertyTableItems.Count; l++)
                        {
                            currentNodeTableItems.Add(propertyTableItems[l]);
                        }
                    }
                }
                // Recursion also runs for placeholders whose type has visible children, so empty
                // cells reach every level below a missing group.
                if (dataStore.getDocElementChildren(currentItemByDocElem, true).Count > 0 || docElemTypes[currentItemByDocElem.documentElementTypeId].hasVisibleChildren())
                {
                    var subrecItems = getTableItemsForCurrentNode(currentItemByDocElem, docElemTypes, dataStore);
                    for (int k = 0; k < subrecItems.Count; k++)
                    {
                        currentNodeTableItems.Add(subrecItems[k]);
                    }
                }
            }
        }
        return currentNodeTableItems;
    }

    private List<TableItemModel> GetTableItemsFromTreeItem(TreeItemModel treeItem, DocElementProperty property, string mergeConfiguration, DataStore dataStore)
    {
        // Existing values get spans that divide the item's row count; a property with no values
        // gets placeholder cells.
        List<TableItemModel> propertyTableItems = dataStore.getPropertyElements(treeItem).Where(element => element.propertyId == property.id).ToList();
        if (propertyTableItems.Count == 0)
        {
            // The placeholder stores the tree item's parentId as its tree item id.
            propertyTableItems = createEmptyTableItems(property.id, treeItem.maxNodesOneType, mergeConfiguration, treeItem.parentId);
        }
        else
        {
            calculateRowSpans(propertyTableItems, treeItem.maxNodesOneType, mergeConfiguration);
            if (mergeConfiguration != "normal" && propertyTableItems.Count < treeItem.maxNodesOneType)
            {
                List<TableItemModel> emptyPropertyTableItems = createEmptyTableItems(property.id, treeItem.maxNodesOneType - propertyTableItems.Count, mergeConfiguration, treeItem.id);
                for (int l = 0; l < emptyPropertyTableItems.Count; l++)
                {
                    propertyTableItems.AddRange(emptyPropertyTableItems);
                }
            }
        }
        return propertyTableItems;
    }

    /*it had happened that because the contained maxNodesOneType has a derivation from expected configuration is needs to fix for having syncron states*/
    private static void recalculateMaxNode(List<TreeItemModel> itemByDocElem, int maxNodesOneType, int currentSum)
    {
        // Raises the row counts of the items until their sum reaches the target, always raising
        // the smallest first. Example: counts [1, 3] with target 6. In pass i=2 the first item
        // rises to 2, and in pass i=3 it rises to 3, which gives [3, 3] and stops the loop.
        int numberOfItems = itemByDocElem.Count;
        bool done;
        if (numberOfItems == 0)
        {
            return;
        }
        int i = 1;
        do
        {
            for (int j = 0; j < numberOfItems; j++)
            {
                // In pass i, only items below i are raised by one, which levels the low items up
                // before any higher one grows.
                if (itemByDocElem[j].maxNodesOneType < i)
                {
                    itemByDocElem[j].maxNodesOneType = itemByDocElem[j].maxNodesOneType + 1;
                    currentSum = currentSum + 1;
                }
                if (currentSum >= maxNodesOneType)
                {
                    break;
                }
            }
            i = i + 1;
            done = currentSum >= maxNodesOneType;
        } while (!done);
    }
    /*this algorithom decides how many cells should be merged related to number of children*/
    private static void calculateRowSpans(List<TableItemModel> items, int maxNodesOneType, string mergeConfiguration)
    {
        // Normal mode spreads the total rows over the items; the other mode gives every item a
        // span of 1.
        var composition = mergeConfiguration == "normal" ? getNormalComposition(maxNodesOneType, items.Count) : getSingleComposition(maxNodesOneType);
        for (int i = 0; i < items.Count; i++)
        {
            items[i].rowSpan = composition[i];
        }
    }

    /// <summary>
    /// Splits number into summandCount whole parts that differ by at most one, with the larger
    /// parts last. Example: 7 over 3 gives 2, 2 and 3. When number is smaller than summandCount,
    /// leading parts are 0, so 2 over 3 gives 0, 1 and 1. A count of 0 returns an empty dictionary.
    /// </summary>
    private static Dictionary<int, int> getNormalComposition(int number, int summandCount)
    {
        Dictionary<int, int> summands = [];
        int k = 0;
        int n = summandCount;
        while (n > 0)
        {
            // Once the remainder divides evenly, all remaining positions get the same share and
            // the loop ends.
            if (number % n == 0)
            {
                int x = number / n;
                for (int j = k; j < summandCount; j++)
                {
                    summands[j] = x;
                }
                return summands;
            }
            else
            {
                // Otherwise this position takes the rounded-down share, and the rest of the number
                // is shared among the positions that remain.
                int x = number / n;
                summands[k] = x;
                k = k + 1;
                n = n - 1;
                number = number - x;
            }
        }
        return summands;
    }

    /// <summary>
    /// Returns summandCount entries keyed 0 to summandCount - 1, each with value 1.
    /// </summary>
    private static Dictionary<int, int> getSingleComposition(int summandCount)
    {
        Dictionary<int, int> summands = [];
        for (int j = 0; j < summandCount; j++)
        {
            summands[j] = 1;
        }
        return summands;
    }

    /// <summary>
    /// Running row total per groupId, used only while findMaxRowSpanCount adds up the rows of
    /// sibling groups.
    /// </summary>
    private class RowSpanChilderNodeType
    {
        public string id
        {
            get;
            set;
        }
        public int value
        {
            get;
            set;
        }
    }
}

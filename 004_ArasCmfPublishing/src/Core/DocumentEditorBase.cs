/*
 * Builds export data for a document. It fetches the document through the Innovator API and asks
 * the subclass which views to export. For each view it builds a fresh DataStore, loads metadata,
 * sorts the tree, derives the column groups, and turns each root tree element into one grid row.
 * The per-view results are packed into ExportViewData together with the Excel settings, after
 * which subclasses may add custom properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Aras.Cmf.Publishing.Core
{
    internal abstract class DocumentEditorBase
    {
        protected readonly IOM.Innovator Innovator;

        /// <summary>
        /// Returns the views and Excel settings to export for the document; a null result makes
        /// GetExportViewData return null.
        /// </summary>
        protected abstract ViewSettings GetViews(string documentId, string itemTypeId, List<string> tabularViewIdsList);

        protected DocumentEditorBase(IOM.Innovator innovator)
        {
            this.Innovator = innovator;
        }

        /// <summary>
        /// Sorts each item's childrenIds in place and recurses depth-first into every child, so the
        /// whole subtree ends up ordered. Each child id must exist in the store, or getDocElement
        /// throws.
        /// </summary>
        internal static void sortTreeItems(TreeItemModel treeItem, DataStore dataStore)
        {
            StableSort(treeItem.childrenIds, new DocElementComparer(dataStore));
            foreach (string id in treeItem.childrenIds)
            {
                sortTreeItems(dataStore.getDocElement(id), dataStore);
            }
        }

        /// <summary>
        /// OrderBy is a stable sort, so ids that compare equal keep their loading order. The sorted
        /// copy is written back into the same list instance, so any holder of that list sees the
        /// new order.
        /// </summary>
        private static void StableSort(List<string> items, IComparer<string> comparer)
        {
            IList<string> users = items.OrderBy(element => element, comparer).ToList();
            items.Clear();
            items.AddRange(users);
        }

        public ExportViewData GetExportViewData(string documentTypeName, string documentId, List<string> spreadsheetViewIdsList)
        {
            // The type id and document id used below are taken from the fetched result, not from
            // the arguments.
            IOM.Item document = this.Innovator.newItem(documentTypeName, "get");
            document.setID(documentId);
            IOM.Item result = document.apply();
            string documentXml = result.node.OuterXml;
            var typeId = result.getAttribute("typeId");

            var documentIdOfResult = result.getID();
            // The loader receives the document's XML once and is reused for every view.
            var dataLoader = new DataLoader(documentXml, this.Innovator);

            var viewSettings = GetViews(documentIdOfResult, typeId, spreadsheetViewIdsList);

            if (viewSettings == null) return null;

            var viewSettingsViewCollection = viewSettings.viewCollection;
            Collection<SpreadsheetData> spreadsheetDataList = new Collection<SpreadsheetData>() { };

            // Each view gets its own DataStore, so tree items and property indexes never mix
            // between views; metadata is reloaded from the same loader for each view.
            foreach (View view in viewSettingsViewCollection)
            {
                DataStore dataStore = new DataStore();

                //loading data for tree view
                MetaData metaData = dataLoader.LoadMetaData(viewSettingsViewCollection, dataStore);
                // Picks the view metadata whose id matches this view; loadData later takes its
                // groupElementTypes.
                var viewData = metaData.viewsData.FirstOrDefault(viewData => viewData.id == view.id);

                // The transformed metadata supplies CurrentColumnGroupCollection, which drives
                // both the grid rows and the stored column groups for this view.
                MetaData spreadsheetData = SpreadsheetTransformer.transformToSpreadsheet(metaData, view.id);

                // Sorting runs before loadData because the comparer only reads stored tree items
                // and their documentElementType, not the type collection.
                sortTreeItems(metaData.rootItem, dataStore);

                dataStore.loadData(
                    metaData.docElementTypes,
                    viewData,
                    metaData.propertyTypeList);

                Tree tree = new Tree(dataStore, metaData.docElementTypes);

                var gridData = getGridDataFromTree(spreadsheetData.CurrentColumnGroupCollection, tree, dataStore);
                // Results are added in view collection order, each tagged with its view id.
                spreadsheetDataList.Add(new SpreadsheetData(spreadsheetData.CurrentColumnGroupCollection, gridData) { ViewId = view.id });
            }

            ExportViewData exportViewData = new ExportViewData(spreadsheetDataList) { ExcelExportSettings = viewSettings.excelExportSettings };
            // Runs once, after all views are built, with the fetched document item; the base
            // version does nothing.
            SetCustomProperties(result, exportViewData);

            return exportViewData;
        }


        protected virtual void SetCustomProperties(IOM.Item document, ExportViewData exportViewData)
        {
            
        }

        /// <summary>
        /// Produces one grid row per root element, in root order; the transformer is created once
        /// and shared by all rows.
        /// </summary>
        private Collection<GridDataRow> getGridDataFromTree(ColumnGroupCollection columnGroupCollection, Tree tree, DataStore dataStore)
        {
            List<TreeItemModel> rootElements = tree.getRootElements();
            StoreFormatTransformer storeFormatTransformer = new StoreFormatTransformer(Innovator);
            Collection<GridDataRow> gridData = new Collection<GridDataRow>();

            for (int i = 0; i < rootElements.Count; i++)
            {
                gridData.Add(
                    storeFormatTransformer.transformToGridRow(
                        rootNode: rootElements[i],
                        columnGroupCollection: columnGroupCollection.ColumnGroups,
                        docElemCollection: tree.getDocElemCollection(),
                        dataStore: dataStore));
            }

            return gridData;
        }


        /// <summary>
        /// Orders tree item ids by their element type: lower sortOrder first, and on equal
        /// sortOrder a regular type before an additional one; otherwise 0, so the stable sort keeps
        /// the load order. For example, types (2, additional), (2, regular) and (1, regular) end up
        /// in the order 1, 2 regular, 2 additional.
        /// </summary>
        private class DocElementComparer : IComparer<string>
        {
            private readonly DataStore dataStore;

            public DocElementComparer(DataStore dataStoreArg)
            {
                dataStore = dataStoreArg;
            }

            public int Compare(string a, string b)
            {
                var first = dataStore.getDocElement(a).documentElementType;
                var second = dataStore.getDocElement(b).documentElementType;

                if (first.sortOrder > second.sortOrder)
                {
                    return 1;
                }
                else if (first.sortOrder < second.sortOrder)
                {
                    return -1;
                }
                else if (first.isAdditional && !second.isAdditional)
                {
                    return 1;
                }
                else if (!first.isAdditional && second.isAdditional)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Output of GetViews: the views to export and the Excel settings passed on to
        /// ExportViewData.
        /// </summary>
        internal class ViewSettings
        {
            public List<View> viewCollection { get; set; }

            public ExcelExportSettings excelExportSettings  { get; set; }
        }
    }
}

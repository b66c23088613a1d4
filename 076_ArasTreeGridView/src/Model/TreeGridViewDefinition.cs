#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The main model class of the tree grid view which holds all the needed configuration, which is used for making the query definition and building the tree grid view.
    /// In Innovator it is manageable through a dedicated item query and Innovator item type "rb_TreeGridView" for each view with all underlying definitions.
    /// </summary>
    /// <example>
    /// The part of the Innovator <c>&lt;Item/&gt;</c> which should be resolved for this class:
    /// <code>
    /// &lt;Item type='rb_TreeGridView' action="QueryBuilder::TgvExecuteEngine.TreeGridViewDefinition::rb_TreeGridView.name=''Sample tree grid view''" /&gt;
    /// </code>
    /// </example>
    public class TreeGridViewDefinition
    {
        /// <summary>
        /// The name of the tree grid view.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The model of the query definition with all the specifics needed for generation it.
        /// </summary>
        public QueryDefinition QueryDefinition { get; }
        internal QueryDefinitionInternal QueryDefinitionInternal { get; private set; }

        /// <summary>
        /// Gets all referenced <see cref="TreeRowDefinition"/> for a specified <see cref="TreeRowDefinition"/> with a specified <see cref="ReferenceType"/>.
        /// </summary>
        /// <remarks>
        /// If <paramref name="contextItems"/> where specified then it returns all <see cref="TreeRowDefinition"/> which <see cref="TreeRowItem.TreeRowDefinition"/> is related to the particular <see cref="TreeRowItem"/> over corresponding <see cref="TreeRowReference"/>.
        /// </remarks>
        /// <param name="parentRow">The parent referenced row for which the referenced rows will be searched.</param>
        /// <param name="referenceType">The type of the reference relationship between the tree rows IE. <see cref="ReferenceType.Child"/> or <see cref="ReferenceType.Join"/>.</param>
        /// <param name="contextItems">The context items are used as a parent in tree row referencing relationship.</param>
        /// <param name="isToGetChildrenOfJoinedRows">
        /// For example if this row is a joined then if this variable is false, we will not get children of this row but only its joined one.
        /// We should get children only in the case we need to get related tree rows because of context items.
        /// In that case this variable is used for recursive calls to get children of joined rows in case "tgv_RetrieveChildrenOfJoinedRows" variable was true
        /// </param>
        /// <returns>An <see cref="IEnumerable{TreeRowDefinition}"/> which contains all the referenced rows.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal IEnumerable<TreeRowDefinition> GetRelatedTreeRowDefinitions(TreeRowDefinition? parentRow, ReferenceType referenceType, ICollection<TreeRowItem>? contextItems = default, bool isToGetChildrenOfJoinedRows = true)
        {
            IEnumerable<TreeRowDefinition> relatedTreeRowDefinitions;

            // for Join we want to reverse the order to get the first the last row created with TGV engine UI
            if (referenceType == ReferenceType.Join)
            {
                // Join children are ordered by RefId and then reversed, so the row with the
                // greatest RefId comes first, as the comment above describes.
                relatedTreeRowDefinitions = TreeRowDefinitions
                    .Where(rowDefinition => TreeRowReferences
                                                .FirstOrDefault(rowReference =>
                                                                    rowReference.ParentRefId == parentRow?.RefId
                                                                     && rowReference.ChildRefId == rowDefinition.RefId
                                                                     && rowReference.ReferenceType == ReferenceType.Join) != null)
                    .OrderBy(rowDefinition => rowDefinition.RefId)
                    .Reverse();
            }
            // the order of other types matters, it should be in the order it is in the TGV engine UI
            else
            {
                // Without context items, matches are children of parentRow; a null parentRow
                // matches references whose ParentRefId is null, which selects the root rows. With
                // context items, matches are children of any context item's row definition.
                relatedTreeRowDefinitions = (
                        from rowDefinition in TreeRowDefinitions
                        join rowReference in TreeRowReferences
                            on rowDefinition.RefId equals rowReference.ChildRefId
                        where (contextItems == null
                               && rowReference.ParentRefId == parentRow?.RefId
                               || contextItems != null
                               && contextItems.Any(contextItem => rowReference.ParentRefId == contextItem.TreeRowDefinition.RefId))
                        && rowReference.ReferenceType == ReferenceType.Child
                        orderby rowReference.ViewOrder
                        select rowDefinition
                    );

                // we need to get results of join references in case "retrieveChildrenOfJoinedRows" is true and we are not getting related tree rows for context items
                if (contextItems == null
                    && isToGetChildrenOfJoinedRows)
                {
                    // for each row get tree references of join type and add results
                    foreach (TreeRowDefinition joinedRow in GetRelatedTreeRowDefinitions(parentRow, ReferenceType.Join))
                    {
                        // Each joined row's children are appended after the direct children. The
                        // recursive call keeps isToGetChildrenOfJoinedRows true, so joins of
                        // joined rows are followed too; a cycle of join references would recurse
                        // without end.
                        relatedTreeRowDefinitions =
                            // recursive way to get all children of joined rows
                            relatedTreeRowDefinitions.Concat(GetRelatedTreeRowDefinitions(joinedRow, referenceType));
                    }
                }
            }

            // The result is deferred LINQ and is evaluated again each time it is enumerated, so it
            // reflects the collections at that moment.
            return relatedTreeRowDefinitions;
        }

        /// <summary>
        /// The collection of the model <see cref="ColumnDefinition"/> holding all the information of all columns to be displayed.
        /// </summary>
        public ICollection<ColumnDefinition> ColumnDefinitions { get; }

        /// <summary>
        /// The collection of the model <see cref="TreeRowDefinition"/> which define row types which can be displayed in the tree grid view.
        /// </summary>
        /// <remarks> An object of this class is used by instances of class <see cref="TreeRow"/> as model. </remarks>
        public ICollection<TreeRowDefinition> TreeRowDefinitions { get; }

        /// <summary>
        /// The collection of the model <see cref="TreeRowReference"/> which are used to connect tree rows together in order to make a tree view.
        /// </summary>
        public ICollection<TreeRowReference> TreeRowReferences { get; }

        /// <summary>
        /// The collection of the model <see cref="LocalStyle"/> which holds all the styles and their style definitions.
        /// </summary>
        public ICollection<LocalStyle> LocalStyles { get; }

        internal TreeGridViewDefinition(
            string name,
            ICollection<ColumnDefinition> columnDefinitions,
            ICollection<TreeRowDefinition> treeRowDefinitions,
            ICollection<TreeRowReference> treeRowReferences,
            ICollection<LocalStyle> localStyles
            )
        {
            // An empty QueryDefinition is created up front so the public property is never null;
            // its item is filled in later by SetQueryDefinitionItem.
            QueryDefinition = new QueryDefinition();
            Name = name;
            ColumnDefinitions = columnDefinitions;
            TreeRowDefinitions = treeRowDefinitions;
            TreeRowReferences = treeRowReferences;
            LocalStyles = localStyles;
        }

        internal void SetQueryDefinitionItem(Item queryDefinitionItem, IErrorLookup errorLookup)
        {
            // The public and internal views must be set together so that
            // GetQueryItemFromDefinition reads the same item that ItemModified exposes.
            QueryDefinition.ItemModified = queryDefinitionItem;
            QueryDefinitionInternal = new QueryDefinitionInternal(queryDefinitionItem, errorLookup);
            QueryDefinition.QueryDefinitionInternal = QueryDefinitionInternal;
        }
    }
}

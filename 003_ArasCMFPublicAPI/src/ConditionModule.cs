/*
 * Turns the conditions set on a request model's properties, including those on nested relationship
 * models, into a forest of matching element references. GetElementsByPropertyConditions queries
 * the stored values for each condition and keeps only the element ids that satisfy all of them.
 * ParseRelationships recurses into child models, and AddParentElementsToChains pushes each match's
 * parent onto its Chain, so the top of every stack is its outermost ancestor.
 * GenerateConditionTree then pops each chain from the root down and joins chains that share a
 * prefix. A null chain list means some condition matched nothing, while an empty list means no
 * level held a condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.CMF.PublicAPI.Models;
using Aras.IOM;
using Aras.Server.Core;


namespace Aras.CMF.PublicAPI
{
    internal class ConditionModule
    {
        /// <summary>
        /// Used to build and run the AML get requests for parent lookups and for the condition
        /// queries.
        /// </summary>
        private readonly IInnovatorContext _innovator;

        public ConditionModule(IInnovatorContext innovator)
        {
            _innovator = innovator;
        }

        /// <summary>
        /// Returns null when no property anywhere in the model tree has a condition, or when
        /// conditions exist but matched nothing and the source item still carries an id or idlist
        /// attribute.
        /// </summary>
        public List<TreeNode> GetConditionTree(ElementInfoModel sourceModel, IContentTypeInfo contentTypeInfo)
        {
            List<TreeNode> forest = null;
            if (RequestHasConditions(sourceModel))
            {
                List<Chain> chains = GenerateChainsForElement(sourceModel, sourceModel.DocumentId, contentTypeInfo);
                if (chains != null && chains.Count > 0)
                {
                    forest = GenerateConditionTree(chains, sourceModel);
                }
                else
                {
                    // Conditions that match nothing leave this request with no other way to select
                    // an item, so it fails with ItemNotFoundException.
                    string id = sourceModel.SourceItem.getAttribute("id");
                    string idList = sourceModel.SourceItem.getAttribute("idlist");
                    if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idList))
                    {
                        throw new ItemNotFoundException();
                    }
                }
            }

            return forest;
        }

        /// <summary>
        /// Pops every chain while building the tree, so the chains are empty afterwards and cannot
        /// be used again.
        /// </summary>
        private static List<TreeNode> GenerateConditionTree(List<Chain> chains, ElementInfoModel sourceModel)
        {
            var forest = new List<TreeNode>();

            foreach (var chain in chains)
            {
                var rootElement = chain.Pop();
                // The root is matched on id and type ignoring case, so chains that start from the
                // same ancestor share one root node.
                var rootNode = forest.FirstOrDefault(x => string.Equals(x.Id, rootElement.ReferenceId, StringComparison.OrdinalIgnoreCase) &&
                                                       string.Equals(x.Type, rootElement.ElementType, StringComparison.OrdinalIgnoreCase));
                if (rootNode == null)
                {
                    rootNode = new TreeNode(rootElement.ReferenceId, rootElement.ElementType);
                    forest.Add(rootNode);
                }

                GenerateTreeForNode(rootNode, chain);
            }

            return forest;
        }

        /// <summary>
        /// Recursively takes the next element off the chain and reuses an existing child with the
        /// same id and type, so chains [P1,S1] and [P1,S2] give P1 with children S1 and S2.
        /// </summary>
        private static void GenerateTreeForNode(TreeNode node, Chain chain)
        {
            if (chain.Count == 0)
            {
                return;
            }

            var currentElement = chain.Pop();
            var newNode = node.Children.FirstOrDefault(x => string.Equals(x.Id, currentElement.ReferenceId, StringComparison.OrdinalIgnoreCase) &&
                                              string.Equals(x.Type, currentElement.ElementType, StringComparison.OrdinalIgnoreCase));
            if (newNode == null)
            {
                newNode = new TreeNode(currentElement.ReferenceId, currentElement.ElementType);
                node.Children.Add(newNode);
            }

            GenerateTreeForNode(newNode, chain);
        }
        
        /// <summary>
        /// The element's own conditions are combined with the chains from its relationships, and
        /// null from either side ends the search at once.
        /// </summary>
        internal List<Chain> GenerateChainsForElement(ElementInfoModel sourceModel, string documentId, IContentTypeInfo contentTypeInfo)
        {
            var chains = ParseRelationships(sourceModel, documentId, contentTypeInfo);
            if (chains == null)
            {
                return null;
            }
            
            var selfElements = GetElementsByPropertyConditions(sourceModel, documentId);
            if (selfElements == null)
            {
                return null;
            }
            
            if (selfElements.Count > 0)
            {
                // Each matching element starts a one-element chain and becomes its leaf.
                var selfChains = selfElements.Select(x => { return new Chain(x); }).ToList();

                // With no relationship chains, the element's own matches are the result. Otherwise
                // only the top elements found by both sides are kept.
                chains = chains.Count > 0 ? MergeChains(chains, selfChains) : selfChains;

                if (chains.Count == 0)
                {
                    return null;
                }
            }
            
            return chains;
        }

        /// <summary>
        /// The results of all relationships are intersected by top element in turn. An empty result
        /// for one relationship means it had no conditions and is skipped rather than intersected.
        /// </summary>
        private List<Chain> ParseRelationships(ElementInfoModel sourceModel, string documentId, IContentTypeInfo contentTypeInfo)
        {
            var mergedChains = new List<Chain>();

            foreach (var relationshipInfo in sourceModel.Relationships)
            {
                var chains = GenerateChainsForElement(relationshipInfo, documentId, contentTypeInfo);
                if (chains == null)
                {
                    return null;
                }
                
                if (chains.Count > 0)
                {
                    // Lifts the child chains one level so that their tops are elements of this
                    // model's type and can be compared with its other chains.
                    chains = AddParentElementsToChains(chains, relationshipInfo, contentTypeInfo);

                    if (mergedChains.Count > 0)
                    {
                        mergedChains = MergeChains(mergedChains, chains);

                        if (mergedChains.Count == 0)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        mergedChains = chains;
                    }
                }
            }

            return mergedChains;
        }

        /// <summary>
        /// Sends one AML batch for all the top elements and pushes each one's parent onto its
        /// chain. Chains whose top has no parent, or more than one matching item, are dropped from
        /// the list.
        /// </summary>
        private List<Chain> AddParentElementsToChains(List<Chain> chains, ElementInfoModel sourceModel, IContentTypeInfo contentTypeInfo)
        {
            string amlParentElementsData = GetRequestForParentElements(chains, sourceModel);
            var parentElements = _innovator.applyAML(amlParentElementsData);
            var chainsToRemove = new List<Chain>();

            ContentElementType elementContentType = contentTypeInfo.GetContentElementTypeByName(sourceModel.ElementType);
            // Every parent pushed here takes the name of the content type registered as the parent
            // of the child's type.
            ContentElementType parentElementContentType = contentTypeInfo.GetContentElementTypeById(elementContentType.ParentId);

            foreach (var chain in chains)
            {
                var elementId = chain.Peek().ReferenceId;
                var parentElement = parentElements.getItemsByXPath($"//Item[reference_id='{elementId}']");
                if (parentElement != null && parentElement.getItemCount() == 1)
                {
                    var parentReferenceId = parentElement.getItemByIndex(0).getProperty("parent_reference_id");
                    if (!string.IsNullOrEmpty(parentReferenceId))
                    {
                        chain.Push(new ElementInfoModel(parentReferenceId, parentElementContentType.Name));
                        continue;
                    }
                }

                chainsToRemove.Add(chain);
            }

            // Chains are removed only after the loop, because changing a list while enumerating it
            // with foreach throws.
            foreach (var chain in chainsToRemove)
            {
                chains.Remove(chain);
            }
            
            return chains;
        }

        /// <summary>
        /// Builds a get item for each distinct top reference id, selecting only reference_id and
        /// parent_reference_id, and wraps the items in one AML root so a single applyAML call
        /// answers them all.
        /// </summary>
        private string GetRequestForParentElements(List<Chain> chains, ElementInfoModel sourceModel)
        {
            string amlString = string.Empty;

            var elementsIds = chains.Select(x => x.Peek().ReferenceId).Distinct().ToList();
            foreach (var id in elementsIds)
            {
                var parentItem = _innovator.newItem(sourceModel.ElementType, "get");
                parentItem.setProperty("reference_id", id);
                parentItem.setAttribute("select", "parent_reference_id, reference_id");
                amlString += parentItem.node.OuterXml;
            }
            return $"<AML>{amlString}</AML>";
        }

        /// <summary>
        /// Keeps the chains from both lists whose top id appears in both, then joins them. For tops
        /// {A,B} and {B,C}, only the chains topped by B remain. Duplicates are not removed, and an
        /// empty result means the two sides conflict.
        /// </summary>
        private static List<Chain> MergeChains(List<Chain> firstArray, List<Chain> secondArray)
        {
            var firstArrayIdList = firstArray.Select(x => x.Peek().ReferenceId).Distinct().ToList();
            var secondArrayIdList = secondArray.Select(x => x.Peek().ReferenceId).Distinct().ToList();

            var intersectIdList = firstArrayIdList.Intersect(secondArrayIdList);

            firstArray = firstArray.Where(x => intersectIdList.Contains(x.Peek().ReferenceId)).ToList();
            secondArray = secondArray.Where(x => intersectIdList.Contains(x.Peek().ReferenceId)).ToList();

            var mergedArray = firstArray.Concat(secondArray).ToList();

            return mergedArray;
        }
        
        /// <summary>
        /// Conditions on the same element are combined with AND. The first condition sets the id
        /// list, each later one intersects it, and a condition with no matches returns null.
        /// </summary>
        internal List<ElementInfoModel> GetElementsByPropertyConditions(ElementInfoModel sourceModel, string documentId)
        {
            List<string> savedReferenceIds = new List<string>();

            foreach (var property in sourceModel.Properties)
            {
                if (!string.IsNullOrEmpty(property.Condition))
                {
                    var referenceIds = GetReferenceIdsByConditions(property, documentId);
                    if (referenceIds.Count == 0)
                    {
                        return null;
                    }
                    else if (savedReferenceIds.Count > 0)
                    {
                        savedReferenceIds = savedReferenceIds.Intersect(referenceIds).ToList();

                        if (savedReferenceIds.Count == 0)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        savedReferenceIds = referenceIds;
                    }
                }
            }

            // An element with no conditioned properties gets an empty list here, which callers
            // read as having no filter rather than as a failure.
            return savedReferenceIds.Select(x => { return new ElementInfoModel(x, sourceModel.ElementType); }).ToList();
        }

        /// <summary>
        /// Queries items of the property's type whose value meets the condition and collects their
        /// element_reference_id values. The query is limited to the document when a document id is
        /// given.
        /// </summary>
        private List<string> GetReferenceIdsByConditions(PropertyInfoModel property, string documentId)
        {
            var referenceIds = new List<string>();

            Item getItem = _innovator.newItem(property.TypeName, "get");
            getItem.setAttribute("select", "element_reference_id");
            getItem.setProperty("value", property.Value);
            getItem.setPropertyCondition("value", property.Condition);
            if (!string.IsNullOrEmpty(documentId))
            {
                getItem.setProperty("source_id", documentId);
            }

            Item savedItem = getItem.apply();
            // An empty list is returned when the result passes the zero-fault check. The caller
            // treats that empty list as no match.
            if (Soap.HasZeroFault(savedItem.dom))
            {
                return referenceIds;
            }

            for (var i = 0; i < savedItem.getItemCount(); i++)
            {
                var item = savedItem.getItemByIndex(i);
                referenceIds.Add(item.getProperty("element_reference_id"));
            }

            return referenceIds;
        }

        /// <summary>
        /// Checks depth first and stops at the first property with a condition.
        /// </summary>
        internal bool RequestHasConditions(ElementInfoModel sourceModel)
        {
            if (sourceModel.Properties.Any(x => !string.IsNullOrEmpty(x.Condition)))
            {
                return true;
            }
            else
            {
                foreach (var relationship in sourceModel.Relationships)
                {
                    if (RequestHasConditions(relationship))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The first element pushed is the leaf, and each parent pushed after it becomes the new top,
    /// so Pop yields the elements from the outermost ancestor down to the leaf.
    /// </summary>
    internal class Chain : Stack<ElementInfoModel>
    {
        public Chain()
            : base()
        { }
        public Chain(ElementInfoModel element)
            : base()
        {
            this.Push(element);
        }
    }
}

/*
 * Answers a request naming a root type, an indexed type and a comma list of ids by returning, for
 * each id, the items linked to it through the cached search index configurations. Main walks every
 * cached indexed configuration whose root type matches and, within it, every nested configuration
 * for the requested indexed type. For each one, GetItemIds runs a discovery-path query and groups
 * its rows by id. The groups are merged into one sorted map, which FillResult writes as Item
 * elements. Subclasses choose the key of each pair, the alias the id filter applies to and the
 * child element name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal abstract class EnterpriseSearchGetLinkedHandler : IInternalMethod
    {
        /// <summary>
        /// Taken from IDatabase.InnDatabase once at construction and protected so subclasses can
        /// query with it.
        /// </summary>
        protected readonly InnovatorDatabase Database;

        private readonly ICacheEnterpriseSearch _cacheEnterpriseSearch;
        private readonly IErrorLookup _errorLookup;

        /// <summary>
        /// Alias of the table whose [ID] column GetItemsQuery filters by the request's id list.
        /// </summary>
        protected abstract string GetCriteriaTableAlias();
        /// <summary>
        /// Receives a row's root id and indexed id. Key becomes the parent Item id in the response;
        /// Value becomes the linked object's IndexedId and the text of its child element.
        /// </summary>
        protected abstract KeyValuePair<string, string> ArrangeIds(string rootId, string indexedId);
        protected abstract string GetLinkedItemTagName();

        protected EnterpriseSearchGetLinkedHandler(
            ICacheEnterpriseSearch cacheEnterpriseSearch, 
            IDatabase database,
            IErrorLookup errorLookup)
        {
            _cacheEnterpriseSearch = cacheEnterpriseSearch;
            Database = database.InnDatabase;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string rootTypeName = BaseXml.GetNodeElement(itemNode, "rootType");
            string indexedTypeName = BaseXml.GetNodeElement(itemNode, "indexedType");
            string idsString = BaseXml.GetNodeElement(itemNode, "idlist");
            string fileType = BaseXml.GetNodeElement(itemNode, "file_type");
            string maxFileSize = BaseXml.GetNodeElement(itemNode, "max_file_size");
            int indexedConfCounter = 0;

            // Keyed by the arranged parent id and kept in key order, so parent Items come out
            // sorted no matter which configuration produced them.
            var ids = new SortedDictionary<string, List<EnterpriseSearchLinkedObject>>();
            IEnumerable<IndexedConfiguration> indexedConfs = _cacheEnterpriseSearch.GetIndexedConfigurations()
                .Where(c => c.RootType.Name == rootTypeName);
            foreach (IndexedConfiguration indexedConf in indexedConfs)
            {
                var relatedConfs = indexedConf.AllIndexedConfigurations.Where(c => c.IndexedType.Name == indexedTypeName);
                foreach (ItemTypeConfiguration relatedConf in relatedConfs)
                {
                    IDictionary<string, List<EnterpriseSearchLinkedObject>> rootIdToLinks = GetItemIds(Database, 
                        relatedConf, 
                        idsString,
                        fileType,
                        maxFileSize);

                    foreach (KeyValuePair<string, List<EnterpriseSearchLinkedObject>> relatedDescKeyValue in rootIdToLinks)
                    {
                        List<EnterpriseSearchLinkedObject> currentRelatedDescs;
                        // When two configurations return the same parent id, their lists are
                        // concatenated rather than replaced.
                        if (ids.TryGetValue(relatedDescKeyValue.Key, out currentRelatedDescs))
                        {
                            currentRelatedDescs.AddRange(relatedDescKeyValue.Value);
                        }
                        else
                        {
                            ids[relatedDescKeyValue.Key] = relatedDescKeyValue.Value;
                        }
                    }

                    // Counts matched configurations, not rows, so a configuration whose query
                    // returns nothing still counts.
                    indexedConfCounter++;
                }
            }

            // Fails only when no configuration matched at all; matches that return no rows give an
            // empty Result instead.
            if (indexedConfCounter == 0)
            {
                throw new InconsistentEsConfigException(string.Format(CultureInfo.InvariantCulture,
                    "No indexed configurations of \"{0}\" indexed type and \"{1}\" root type is found.",
                    indexedTypeName, rootTypeName));
            }

            FillResult(outDom, ids, GetLinkedItemTagName());
        }

        /// <summary>
        /// Writes one Item per map entry, in the map's order, with its children sorted by
        /// IndexedId. For example, {"A": ["2", "1"]} becomes an Item with id "A" holding two
        /// elements with the texts "1" and "2", each carrying any attributes that
        /// SetAdditionalAttributes adds.
        /// </summary>
        internal void FillResult(XmlDocument document, IDictionary<string, List<EnterpriseSearchLinkedObject>> ids, string linkedItemTagName)
        {
            XmlElement resultNode = document.GetResultNodeFromResponse();

            foreach (KeyValuePair<string, List<EnterpriseSearchLinkedObject>> parentIdToLinkIdsObjectPair in ids)
            {
                XmlElement parentItem = document.CreateElement("Item");
                parentItem.SetAttribute("id", parentIdToLinkIdsObjectPair.Key);
                foreach (EnterpriseSearchLinkedObject linkedObject in parentIdToLinkIdsObjectPair.Value.OrderBy(p => p.IndexedId))
                {
                    string indexedId = linkedObject.IndexedId;
                    var linkedItemNode = document.CreateElement(linkedItemTagName);
                    linkedItemNode.InnerText = indexedId;
                    SetAdditionalAttributes(linkedObject, linkedItemNode);
                    parentItem.AppendChild(linkedItemNode);
                }
                resultNode.AppendChild(parentItem);
            }
        }

        /// <summary>
        /// Runs one query for a single configuration and groups its rows by the Key from
        /// ArrangeIds. Each row becomes a linked object whose IndexedId is the Value from
        /// ArrangeIds.
        /// </summary>
        protected IDictionary<string, List<EnterpriseSearchLinkedObject>> GetItemIds(InnovatorDatabase database, 
            ItemTypeConfiguration configuration, 
            string idsString,
            string fileType,
            string maxFileSize)
        {
            IDictionary<string, List<EnterpriseSearchLinkedObject>> result = new SortedDictionary<string, List<EnterpriseSearchLinkedObject>>();
            // A list such as "a,b" gives two ids. An empty string gives one empty id.
            var allIds = idsString.Split(',').ToList();
            ItemCriteria fileTypeCriteria = null;
            if (!string.IsNullOrEmpty(fileType))
            {
                // The comma list of file types is bound as @file_type_value and applies to the
                // indexed table's file_type column.
                fileTypeCriteria = new ItemCriteria(_errorLookup, $"[{ParsedDiscoveryPath.IndexedTableAlias}].file_type", fileType.Split(','));
                fileTypeCriteria.ParamName = "@file_type_value";
            }

            string maxFileSizeCriteria = null;
            int maxFileSizeNumber;
            // The size filter is added only when max_file_size parses as an int; otherwise the
            // query has no size limit.
            if (!string.IsNullOrEmpty(maxFileSize) && int.TryParse(maxFileSize, out maxFileSizeNumber))
            {
                maxFileSizeCriteria = $"[{ParsedDiscoveryPath.IndexedTableAlias}].file_size <= @max_size_value";
            }
            // The match is ordinal and case-sensitive. It decides whether the file_type and
            // vault_id columns are read from each row.
            bool isFile =
                string.Equals("File", configuration.IndexedType.Name, StringComparison.Ordinal);
            var criteria = new ItemCriteria(_errorLookup, "[" + GetCriteriaTableAlias() + "].[ID]", allIds);
            var queryBuilder = configuration.DiscoveryPath.GetItemsQuery(database, criteria, fileTypeCriteria, maxFileSizeCriteria);


            var parameters = new InnovatorDBCommandParameterCollection();
            // The id criteria is always bound. The file-type and size parameters are added only
            // when their clauses were passed to GetItemsQuery above.
            parameters.Add(criteria);
            if (fileTypeCriteria != null)
            {
                parameters.Add(fileTypeCriteria);
            }

            if (maxFileSizeCriteria != null)
            {
                // The value is bound as the original request string, not the parsed number.
                parameters.Add("@max_size_value", InnovatorDataType.String, maxFileSize);
            }
            
            var resultDataSet = InnovatorDatabase.ExecuteSelectCommand(database.CreateCommand(queryBuilder.ToString(), parameters));
            
            while (!resultDataSet.Eof)
            {
                var rootId = (string)resultDataSet["root_id"];
                var indexedObjectId = (string)resultDataSet["indexed_id"];
                KeyValuePair<string, string> arrangedIdsKeyValue = ArrangeIds(rootId, indexedObjectId);
                List<EnterpriseSearchLinkedObject> idsCollection;
                if (!result.TryGetValue(arrangedIdsKeyValue.Key, out idsCollection))
                {
                    // The first row for a key creates its list; later rows for the same key append
                    // to it.
                    result[arrangedIdsKeyValue.Key] = idsCollection = new List<EnterpriseSearchLinkedObject>();
                }
                EnterpriseSearchLinkedObject linkedObject = AssignValuesToFields(resultDataSet, isFile);
                linkedObject.IndexedId = arrangedIdsKeyValue.Value;
                idsCollection.Add(linkedObject);
                resultDataSet.MoveNext();
            }
            return result;
        }

        /// <summary>
        /// Adds file_type and vault_id attributes only when they are non-empty. For non-file types
        /// both stay null, so nothing is added. Overrides can add other attributes.
        /// </summary>
        protected virtual void SetAdditionalAttributes(EnterpriseSearchLinkedObject linkedObject, XmlElement linkedItemNode)
        {
            string fileType = linkedObject.FileType;
            if (!string.IsNullOrEmpty(fileType))
            {
                linkedItemNode.SetAttribute("file_type", fileType);
            }

            string vaultId = linkedObject.VaultId;
            if (!string.IsNullOrEmpty(vaultId))
            {
                linkedItemNode.SetAttribute("vault_id", vaultId);
            }
        }

        private static EnterpriseSearchLinkedObject AssignValuesToFields(IInnovatorDataSet resultDataSet, bool isFile)
        {
            var linkedObject = new EnterpriseSearchLinkedObject();
            // A DBNull column becomes a null DateTime? instead of failing the cast.
            linkedObject.IndexedOn =  resultDataSet["indexed_on"] is DBNull ? new DateTime?() : (DateTime)resultDataSet["indexed_on"];
            linkedObject.ModifiedOn = resultDataSet["modified_on"] is DBNull ? new DateTime?() : (DateTime)resultDataSet["modified_on"];
            if (isFile)
            {
                // A DBNull becomes an empty string, which SetAdditionalAttributes then leaves out
                // of the output.
                linkedObject.FileType = resultDataSet["file_type"] is DBNull ? string.Empty : (string)resultDataSet["file_type"];
                linkedObject.VaultId = resultDataSet["vault_id"] is DBNull ? string.Empty : (string)resultDataSet["vault_id"];
            }
            return linkedObject;
        }

        internal class EnterpriseSearchLinkedObject
        {
            public string IndexedId { get; set; }

            public DateTime? IndexedOn { get; set; }

            public DateTime? ModifiedOn { get; set; }

            public string FileType { get; set; }

            public string VaultId { get; set; }
        }
    }
}

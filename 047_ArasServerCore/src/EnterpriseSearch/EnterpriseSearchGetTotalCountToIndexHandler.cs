/*
 * Returns, as the response Result, the number of distinct items that the search index
 * configuration for a root type and an indexed type covers. Main requires both request properties.
 * GetItemsCountInConfiguration takes the first cached configuration whose root type matches
 * case-insensitively and builds a COUNT query over its discovery-path joins. For the indexed type
 * "File" it builds one subquery per file configuration whose extensions resolve to known file type
 * ids, joined with UNION ALL, and fills a map of SQL parameters. The executor sums the counts of
 * all returned rows; if no file type matched, the result is 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchGetTotalCountToIndexHandler : IInternalMethod
    {
        /// <summary>
        /// Used both as the column alias in the generated SQL and as the column read back from the
        /// results.
        /// </summary>
        private const string ResultColumnName = "ITEMS_COUNT";
        private const string NoIndexConfigurationErrorPatern = "There is no Indexed Configuration for the '{0}' root ItemType and the '{1}' related ItemType.";
        private const string PropertyIsNotSetErrorPattern = "The property '{0}' has invalid value or is not set.";
        private const string RootTypeParameterName = "rootType";
        private const string IndexedTypeParameterName = "indexedType";

        private readonly ICacheEnterpriseSearch _cacheEnterpriseSearch;
        private readonly ICacheFileType _cacheFileType;
        private readonly IDatabase _database;
        private readonly IErrorLookup _errorLookup;

        public EnterpriseSearchGetTotalCountToIndexHandler(
            ICacheEnterpriseSearch cacheEnterpriseSearch,
            ICacheFileType cacheFileType,
            IDatabase database,
            IErrorLookup errorLookup)
        {
            _cacheEnterpriseSearch = cacheEnterpriseSearch;
            _cacheFileType = cacheFileType;
            _database = database;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            InnovatorDatabase database = _database.InnDatabase;
            InputParameters inputParams = GetInputParams(inDom);

            if (string.IsNullOrEmpty(inputParams.RootItemType))
            {
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, PropertyIsNotSetErrorPattern, RootTypeParameterName));
            }

            if (string.IsNullOrEmpty(inputParams.IndexedItemType))
            {
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, PropertyIsNotSetErrorPattern, IndexedTypeParameterName));
            }

            int itemCountInConfiguration = GetItemsCountInConfiguration(inputParams, database);
            Soap.SetResult(outDom, itemCountInConfiguration.ToString(CultureInfo.InvariantCulture));
        }

        private int GetItemsCountInConfiguration(InputParameters inputParams, InnovatorDatabase database)
        {
            // The root type match ignores case, and only the first matching configuration is used.
            // A null cache or null list is treated as no configuration and throws below.
            var indexedConfiguration = _cacheEnterpriseSearch?.GetIndexedConfigurations()
                ?.FirstOrDefault(x => x.RootType.Name.ToUpperInvariant() == inputParams.RootItemType.ToUpperInvariant());

            if (indexedConfiguration == null)
            {
                throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, NoIndexConfigurationErrorPatern, inputParams.RootItemType, inputParams.IndexedItemType));
            }

            // Looked up for both branches but checked only in the non-file branch.
            var childConfiguration = indexedConfiguration.IndexedItemTypes
                .FirstOrDefault(x => x.IndexedType.Name.ToUpperInvariant()
                    .Equals(inputParams.IndexedItemType.ToUpperInvariant(), StringComparison.Ordinal));

            // Maps parameter names to comma lists of quoted file type ids. Only the file branch
            // fills it; for item types it stays empty.
            var fileTypeIds = new Dictionary<string, string>();

            StringBuilder sqlForItemsCountInConfiguration;
            // This comparison is ordinal and case-sensitive, unlike the root type match, so "file"
            // takes the item branch.
            if (inputParams.IndexedItemType.Equals("File", StringComparison.Ordinal))
            {
                var fileConfigurations = indexedConfiguration.IndexedFiles;
                if (fileConfigurations == null || !fileConfigurations.Any())
                {
                    throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, NoIndexConfigurationErrorPatern, inputParams.RootItemType, inputParams.IndexedItemType));
                }
                sqlForItemsCountInConfiguration = GetSqlForItemsCountInFileConfigurations(fileConfigurations, database, fileTypeIds);
            }
            else
            {
                if (childConfiguration == null)
                {
                    throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, NoIndexConfigurationErrorPatern, inputParams.RootItemType, inputParams.IndexedItemType));
                }
                sqlForItemsCountInConfiguration = GetSqlForItemsCountInItemConfigurations(childConfiguration, database);
            }

            return ExecuteSqlForItemsCountInConfiguration(database, sqlForItemsCountInConfiguration, fileTypeIds);
        }

        /// <summary>
        /// Builds one subquery for each file configuration whose extensions match at least one file
        /// type, and joins them with UNION ALL. Returns null when none match, which the executor
        /// turns into 0.
        /// </summary>
        private StringBuilder GetSqlForItemsCountInFileConfigurations(
            List<FileConfiguration> fileConfigurations, 
            InnovatorDatabase database, 
            Dictionary<string, string> fileTypeIds)
        {
            var subQuery = 0;
            var setFileTypeIdsNotEmpty = new StringBuilder();

            for (var i = 0; i < fileConfigurations.Count; i++)
            {
                var fileExtensions = fileConfigurations[i].Extensions.Split(',').ToList();
                if (fileExtensions.Count > 0)
                {
                    var setFileTypeIds = GetFileTypeIds(fileExtensions);
                    if (setFileTypeIds.Count > 0)
                    {
                        // A UNION ALL separator comes before every subquery except the first; the
                        // first gets an empty line instead.
                        setFileTypeIdsNotEmpty.AppendWindowsLine(subQuery > 0 ? "UNION ALL" : string.Empty);

                        // For example, ids 'A' and 'B' become the single string "'A','B'", bound
                        // as one parameter.
                        var setOfFileTypeIds = string.Join(",", setFileTypeIds.ToArray());
                        // The name uses the configuration's index i, not the subquery count, so
                        // skipped configurations leave gaps: for example @fileTypeIds0 and
                        // @fileTypeIds2.
                        var nameOfFileTypesId = "@fileTypeIds" + i.ToString(CultureInfo.InvariantCulture);
                        fileTypeIds.Add(nameOfFileTypesId, setOfFileTypeIds);

                        StringBuilder sqlForOneFileConf = GetSqlForItemsCountInFileConfigurationsSubQuery(fileConfigurations[i], database, nameOfFileTypesId);
                        setFileTypeIdsNotEmpty.Append(sqlForOneFileConf);
                        subQuery++;
                    }
                }
            }
            return subQuery > 0 ? setFileTypeIdsNotEmpty : null;
        }

        /// <summary>
        /// For each configured extension, collects the quoted ids of every file type whose
        /// extension list contains it, ignoring case. For example, "jpg" against a type with
        /// "JPG,JPEG" gives that type's id. A type matched by two configured extensions is added
        /// twice.
        /// </summary>
        private List<string> GetFileTypeIds(List<string> fileExtensions)
        {
            var result = new List<string>();
            var systemFileTypesExts = GetSystemFileTypesExtensions();

            foreach (var fileExtension in fileExtensions)
            {
                // Configured extensions are matched case-insensitively against each of the
                // upper-cased system extensions of a file type.
                var setFileTypeIds = systemFileTypesExts.Where(x => x.Value.Split(',').Contains(fileExtension, StringComparer.OrdinalIgnoreCase) 
                    && !string.IsNullOrEmpty(x.Key))
                    .Select(y => string.Format(CultureInfo.InvariantCulture, "'{0}'", y.Key));
                result.AddRange(setFileTypeIds);
            }

            return result;
        }

        /// <summary>
        /// Maps file type id to its upper-cased extensions as a comma list, e.g. "JPG,JPEG"
        /// keeps both JPG and JPEG.
        /// </summary>
        private Dictionary<string, string> GetSystemFileTypesExtensions()
        {
            FileTypesInfo fileTypesCache = _cacheFileType.GetFileTypes();
            var result = new Dictionary<string, string>();
            foreach (var fileType in fileTypesCache.ById)
            {
                var fileExts = fileType.Value.Extension;
                if (!string.IsNullOrEmpty(fileExts))
                {
                    var extsArray = fileExts.Split(',');
                    foreach (var ext in extsArray)
                    {
                        var fileTypeId = fileType.Key;
                        // The first extension of a type starts its entry; later ones are appended
                        // after a comma. Types with no extension are skipped.
                        if (!result.ContainsKey(fileTypeId))
                        {
                            result.Add(fileTypeId, ext.ToUpperInvariant());
                        }
                        else
                        {
                            result[fileTypeId] += "," + ext.ToUpperInvariant();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reuses the item-configuration query and restricts the indexed table's FILE_TYPE to the
        /// ids that GenerateTableOfIDs returns from the named parameter.
        /// </summary>
        private static StringBuilder GetSqlForItemsCountInFileConfigurationsSubQuery(FileConfiguration fileConfiguration, InnovatorDatabase database, string fileTypeIds)
        {
            var sqlQuery = GetSqlForItemsCountInItemConfigurations(fileConfiguration, database);

            sqlQuery.AppendFormat(CultureInfo.InvariantCulture,
                " WHERE ({0}.[FILE_TYPE] in (SELECT [ID] FROM [innovator].[{1}]({2})))",
                ParsedDiscoveryPath.IndexedTableAlias,
                "GenerateTableOfIDs",
                fileTypeIds);

            return sqlQuery;
        }

        /// <summary>
        /// Produces "SELECT COUNT(DISTINCT alias.[ID]) ITEMS_COUNT FROM rootTable rootAlias"
        /// followed by the path joins. The count is over the indexed alias when the path has
        /// members; otherwise it counts root rows.
        /// </summary>
        private static StringBuilder GetSqlForItemsCountInItemConfigurations(ItemTypeConfiguration childConfiguration, InnovatorDatabase database)
        {
            var rootItemTypeName = database.GetTableName(childConfiguration.IndexedConfiguration.RootType);
            var sqlQuery = new StringBuilder();
            sqlQuery.AppendFormat(CultureInfo.InvariantCulture,
                "SELECT COUNT(DISTINCT {0}.[ID]) {1} FROM {2} {3} ",
                   childConfiguration.DiscoveryPath.Members.Count > 0 ? ParsedDiscoveryPath.IndexedTableAlias : ParsedDiscoveryPath.RootTableAlias,
                   ResultColumnName,
                   rootItemTypeName,
                   ParsedDiscoveryPath.RootTableAlias);

            if (childConfiguration.DiscoveryPath.Members.Count > 0)
            {
                // Each member is joined onto the one before it. For example, three members give
                // two joins: member 1 onto 0, and member 2 onto 1.
                for (var i = 0; i < childConfiguration.DiscoveryPath.Members.Count - 1; i++)
                {
                    sqlQuery.Append(childConfiguration.DiscoveryPath.Members[i + 1].GetJoinString(database, childConfiguration.DiscoveryPath.Members[i]));
                }
            }

            return sqlQuery;
        }

        /// <summary>
        /// Binds every collected parameter, runs the query and adds up ITEMS_COUNT across rows.
        /// With UNION ALL this sums the per-configuration counts. A null or empty query returns 0
        /// without touching the database.
        /// </summary>
        private static int ExecuteSqlForItemsCountInConfiguration(InnovatorDatabase database, StringBuilder sqlQuery, Dictionary<string, string> fileTypeIds)
        {
            var itemsAmount = 0;
            if (sqlQuery != null && sqlQuery.Length > 0)
            {
                var sqlParams = new InnovatorDBCommandParameterCollection();
                foreach(var fileTypeId in fileTypeIds)
                {
                    sqlParams.Add(fileTypeId.Key, InnovatorDataType.String, fileTypeId.Value);
                }

                var resultsDb = InnovatorDatabase.ExecuteSelectCommand(database.CreateCommand(sqlQuery.ToString(), sqlParams));
                while (!resultsDb.Eof)
                {
                    // The cast requires the database to return the count as an int.
                    itemsAmount += (int)resultsDb[ResultColumnName];
                    resultsDb.MoveNext();
                }
            }
            return itemsAmount;
        }

        private InputParameters GetInputParams(XmlDocument inDom)
        {
            // Main rejects either value if it comes back null or empty.
            XmlNode itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            return new InputParameters()
            {
                RootItemType = BaseXml.GetNodeElement(itemNode, RootTypeParameterName),
                IndexedItemType = BaseXml.GetNodeElement(itemNode, IndexedTypeParameterName)
            };
        }

        private class InputParameters
        {
            public string RootItemType { get; set; }
            public string IndexedItemType { get; set; }
        }
    }
}

/*
 * Lists, as a SOAP Result envelope, the items of one root item type that still need indexing, one
 * page at a time. Main reads the page, page size, root type, optional file_type ids and an
 * optional indexed_before date from the request item. It then selects root-table rows whose
 * INDEXED_ON is null or older than MODIFIED_ON. When that page comes back short, it moves the row
 * window and fills the rest with root ids reached through the non-root item types and the files of
 * the matching indexed configuration, using one UNION query. Main sets _maxFileSize before any
 * query is built, because the SQL builders and the parameter code both read it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    ///     ES internal method.
    /// </summary>
    internal class EnterpriseSearchFetchItemsToIndex : IInternalMethod
    {
        /// <summary>
        ///     Instance of Database.
        /// </summary>
        private readonly IDatabase _database;

        /// <summary>
        ///     Instance of the <see cref="IErrorLookup" />.
        /// </summary>
        private readonly IErrorLookup _errorLookup;

        /// <summary>
        ///     Instance of the <see cref="ICacheEnterpriseSearch" />.
        /// </summary>
        private readonly ICacheEnterpriseSearch _cacheEnterpriseSearch;

        /// <summary>
        ///     Instance of the <see cref="ICacheFileType" />.
        /// </summary>
        private readonly ICacheFileType _cacheFileType;

        /// <summary>
        ///     Instance of the <see cref="ICacheItemType" />.
        /// </summary>
        private readonly ICacheItemType _cacheItemType;

        /// <summary>
        /// Smallest MAXFILESIZE across queue crawlers, in bytes, as an invariant-culture string, or
        /// null when no crawler gives a usable value; Main recomputes it on each call.
        /// </summary>
        private string _maxFileSize;

        private const string MaxFileSizeParam = "@max_size_value";

        public EnterpriseSearchFetchItemsToIndex(ICacheEnterpriseSearch cacheEnterpriseSearch, ICacheFileType cacheFileType, ICacheItemType cacheItemType, IDatabase database, IErrorLookup errorLookup)
        {
            _cacheEnterpriseSearch = cacheEnterpriseSearch;
            _cacheFileType = cacheFileType;
            _cacheItemType = cacheItemType;
            _database = database;
            _errorLookup = errorLookup;
        }

        /// <summary>
        /// Steps run in a fixed order: parse the input, resolve the root table, read the size
        /// limit, write the root rows, and then, only when the page is short, write the child and
        /// file rows into the same buffer.
        /// </summary>
        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var inputParams = GetInputParams(inDom);

            var database = _database.InnDatabase;

            var rootItemTypeInfo = _cacheItemType.GetItemType(CriteriaType.Name, inputParams.RootItemType);
            var rootTableName = database.GetTableName(rootItemTypeInfo);

            // Must run before FetchItemsFromRootTable, which decides from _maxFileSize whether to
            // add the file_size condition and its parameter.
            _maxFileSize = GetMaxFileSizeFromQueueCrawler();

            var buffer = new StringBuilder();
            buffer.Append("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result>");
            var resultsCount = FetchItemsFromRootTable(buffer, inputParams, rootTableName, database);

            // A short page means the root table had fewer pending rows than requested. For
            // example, with PageSize 50 and 20 root rows, the remaining 30 slots are filled from
            // child configurations.
            if (resultsCount < inputParams.PageSize)
            {
                inputParams = ReInitInputParams(rootItemTypeInfo.InstanceData, inputParams, database, resultsCount);
                FindItemsInChildrenConfigurations(inputParams, buffer, database);
            }

            buffer.Append("</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
            // LoadXml replaces whatever outDom held before with the assembled envelope.
            outDom.LoadXml(buffer.ToString());
        }

        /// <summary>
        /// Scans every ESQUEUECRAWLER (type compared upper-case) and reads its semicolon-separated
        /// Params for a MAXFILESIZE: entry given in megabytes. For example, "MaxFileSize:1.5" gives
        /// 1.5*1024*1024 = 1572864 bytes. When several crawlers give values, the smallest one wins.
        /// </summary>
        private string GetMaxFileSizeFromQueueCrawler()
        {
            var results = new List<int>();

            foreach (var item in _cacheEnterpriseSearch.GetCrawlerInfoList().ById
                .Where(x => x.Value.Type.ToUpperInvariant() == "ESQUEUECRAWLER").ToList())
            {
                var queueCrawler = item.Value;

                if (!string.IsNullOrEmpty(queueCrawler.Params))
                {
                    foreach (var queueCrawlerParameter in queueCrawler.Params.Split(';'))
                    {
                        var queueCrawlerParameterUpper = queueCrawlerParameter.ToUpperInvariant();
                        if (queueCrawlerParameterUpper.Contains("MAXFILESIZE:"))
                        {
                            var indexOfFirstSeparator = queueCrawlerParameterUpper.IndexOf(':');
                            double maxFileSize;
                            // The text after the first colon is parsed with double.TryParse under
                            // the current culture, and entries that fail to parse are skipped. The
                            // cast to int truncates any fractional byte.
                            if (queueCrawlerParameterUpper.Length > indexOfFirstSeparator && double.TryParse(queueCrawlerParameterUpper.Substring(queueCrawlerParameterUpper.IndexOf(':') + 1), out maxFileSize))
                            {
                                var convertedToBytesMaxFileSize = (int)(maxFileSize * 1024.0 * 1024.0);
                                results.Add(convertedToBytesMaxFileSize);
                            }
                        }
                    }
                }
            }

            if (!results.Any())
            {
                return null;
            }
            var result = results.Min();
            return result.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collects the extensions that ESFILECRAWLER crawlers accept from their Params TYPES:
        /// entry. Only the first TYPES entry of each crawler is used. The extensions are
        /// upper-cased, split on commas without trimming, and deduplicated across crawlers; for
        /// example, "Types:pdf,docx" gives PDF and DOCX.
        /// </summary>
        private List<string> GetFileCrawlerExtensions()
        {
            var results = new List<string>();
            var esFileCrawlers = _cacheEnterpriseSearch.GetCrawlerInfoList().ById
                .Where(crawler => crawler.Value.Type.ToUpperInvariant() == "ESFILECRAWLER");

            foreach (var esFileCrawler in esFileCrawlers.ToList())
            {
                var crawler = esFileCrawler.Value;
                if (!string.IsNullOrEmpty(crawler.Params))
                {
                    foreach (var crawlerParameter in crawler.Params.Split(';'))
                    {
                        var crawlerParameterUpper = crawlerParameter.ToUpperInvariant();
                        if (crawlerParameterUpper.Contains("TYPES:"))
                        {
                            var extensionsInline = crawlerParameterUpper.Substring(crawlerParameterUpper.IndexOf(':') + 1);
                            results.AddRange(extensionsInline.Split(','));
                            break;
                        }
                    }
                }
            }

            results = results.Distinct().ToList();
            return results;
        }

        /// <summary>
        /// Maps each upper-cased extension to the id of a file type that lists it. When two file
        /// types share an extension, the first one enumerated keeps it, because later duplicates
        /// are skipped.
        /// </summary>
        private Dictionary<string, string> GetSystemFileTypesExtensions()
        {
            var systemFileTypes = _cacheFileType.GetFileTypes();
            var results = new Dictionary<string, string>();
            foreach (var systemFileType in systemFileTypes.ById)
            {
                var fileExtensions = systemFileType.Value.Extension;
                if (!string.IsNullOrEmpty(fileExtensions))
                {
                    var validExtensions = fileExtensions.Split(',');
                    foreach (var validExtension in validExtensions)
                    {
                        var extensionsUpper = validExtension.ToUpperInvariant();
                        if (!results.ContainsKey(extensionsUpper))
                        {
                            results.Add(validExtension.ToUpperInvariant(), systemFileType.Key);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Keeps only the configuration's extensions that some file crawler also accepts. A "*"
        /// entry replaces the result with every crawler extension and stops the scan. For example,
        /// config "pdf,txt" with crawler extensions PDF and DOCX gives [PDF]; an empty Extensions
        /// value gives an empty list.
        /// </summary>
        private List<string> GetFileExtensionsFromConfiguration(FileConfiguration fileConfiguration)
        {
            var results = new List<string>();
            if (!string.IsNullOrEmpty(fileConfiguration.Extensions))
            {
                var configurationExtensions = fileConfiguration.Extensions.Split(',');
                var fileCrawlerExtensions = GetFileCrawlerExtensions();
                foreach (var extension in configurationExtensions)
                {
                    if (string.Equals(extension, "*", StringComparison.OrdinalIgnoreCase))
                    {
                        results = fileCrawlerExtensions;
                        break;
                    }
                    else if (fileCrawlerExtensions.Contains(extension.ToUpperInvariant()))
                    {
                        results.Add(extension.ToUpperInvariant());
                    }
                }
            }

            results = results.Distinct().ToList();
            return results;
        }

        /// <summary>
        /// Turns extensions into quoted file type ids such as 'id1', ready to be joined into a
        /// comma list. Extensions with no known file type are dropped silently.
        /// </summary>
        private List<string> GetFileTypeIds(List<string> fileExtensions)
        {
            var results = new List<string>();
            var systemFileTypesExtensions = GetSystemFileTypesExtensions();
            foreach (var fileExtension in fileExtensions)
            {
                if (systemFileTypesExtensions.TryGetValue(fileExtension, out var fileTypeId))
                {
                    results.Add(string.Format(CultureInfo.InvariantCulture, "'{0}'", fileTypeId));
                }
            }

            return results;
        }

        /// <summary>
        /// Moves the row window so the child query supplies the missing rows. If root rows were
        /// found, the window starts at 1: with PageSize 50 and 20 found, the window is 1..30. If
        /// none were found, the pending root count is subtracted from the start: page 3 with 80
        /// pending gives begin 101-80 = 21 and end 21+50-1 = 70. The same InputParams instance is
        /// changed and returned.
        /// </summary>
        private static InputParams ReInitInputParams(string rootTableName, InputParams inputParams, InnovatorDatabase database, int itemsCount)
        {
            var currentPageItemsCount = GetRootItemCount(rootTableName, inputParams.IndexedBeforeDateTime, database);
            var itemsCountToFind = inputParams.PageSize - itemsCount;

            if (itemsCount > 0)
            {
                inputParams.PageBeginNumber = 1;
            }
            else
            {
                inputParams.PageBeginNumber -= currentPageItemsCount;
            }

            inputParams.PageEndNumber = inputParams.PageBeginNumber + itemsCountToFind - 1;

            return inputParams;
        }

        /// <summary>
        ///     Parses input parameters,
        /// </summary>
        /// <param name="inDom">The xml document with all input attributes.</param>
        /// <returns>inputparams</returns>
        private InputParams GetInputParams(XmlDocument inDom)
        {
            // GetNotNullRequestItem is handed _errorLookup along with the request document.
            var itemNd = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // Missing page or pagesize attributes come back from GetAttribute as empty strings, so
            // int.Parse throws a FormatException.
            var inputParams = new InputParams
            {
                RootItemType = itemNd.GetAttribute("type"),
                Page = int.Parse(itemNd.GetAttribute("page"), CultureInfo.InvariantCulture),
                PageSize = int.Parse(itemNd.GetAttribute("pagesize"), CultureInfo.InvariantCulture),
                FileTypeIds = BaseXml.GetNodeElement(itemNd, "file_type")
            };

            // One-based row window. For example, page 3 with size 50 gives rows 101..150, which
            // match the ROW_NUMBER values in the paged queries.
            inputParams.PageBeginNumber = (inputParams.Page - 1) * inputParams.PageSize + 1;
            inputParams.PageEndNumber = inputParams.PageBeginNumber + inputParams.PageSize - 1;
            inputParams.IndexedBeforeDateTime = GetIndexedBeforeTime(itemNd);

            return inputParams;
        }

        /// <summary>
        /// Uses the first indexed configuration whose root type name matches the request type
        /// case-insensitively. If none matches, nothing beyond the root rows is written.
        /// </summary>
        private void FindItemsInChildrenConfigurations(InputParams inputParams, StringBuilder buffer, InnovatorDatabase database)
        {
            var configurations = _cacheEnterpriseSearch.GetIndexedConfigurations().FirstOrDefault(x => x.RootType.Name.ToUpperInvariant() == inputParams.RootItemType.ToUpperInvariant());
            if (configurations == null)
            {
                return;
            }

            var childConfigurations = configurations.IndexedItemTypes.Where(x => !x.IsRoot).ToList();
            var fileConfigurations = configurations.IndexedFiles;

            if (childConfigurations.Count > 0 || fileConfigurations.Count > 0)
            {
                // Filled by the SQL builder with parameter name to value pairs for file type lists
                // and the size limit, then bound by the executor; the two calls must share this
                // instance.
                var fileTypeIDs = new Dictionary<string, string>();
                var sqlQuery = GetSqlForChildrenConfigurations(inputParams, childConfigurations, fileConfigurations, database, fileTypeIDs);
                ExecuteSqlForChildrenConfigurations(inputParams, buffer, database, sqlQuery, fileTypeIDs);
            }
        }

        /// <summary>
        /// Wraps a UNION of one subquery per child configuration and per usable file configuration.
        /// The combined rows are numbered by CREATED_ON and the same row window is applied. Returns
        /// null when no subquery was added, for example when every file configuration filters down
        /// to no known extension and there are no child configurations.
        /// </summary>
        private StringBuilder GetSqlForChildrenConfigurations(InputParams inputParams, List<ItemTypeConfiguration> childConfigurations, List<FileConfiguration> fileConfigurations, InnovatorDatabase database, Dictionary<string, string> fileTypeIDs)
        {
            var sqlCount = 0;
            var result = new StringBuilder();
            result.AppendWindowsLine("SELECT RES.[root_id], RES.[INDEXED_ON], RES.[MODIFIED_ON] FROM ( ");
            result.AppendWindowsLine("   SELECT DISTINCT\r\n" +
                "\t\t\t\tALL_RECORDS.[root_id],\r\n" +
                "\t\t\t\tALL_RECORDS.[INDEXED_ON],\r\n" +
                "\t\t\t\tALL_RECORDS.[MODIFIED_ON],\r\n" +
                "\t\t\t\tROW_NUMBER() OVER ( ORDER BY [CREATED_ON]) AS ROW_INDEX FROM ( ");

            for (var i = 0; i < childConfigurations.Count; i++)
            {
                // The first child subquery gets an empty line; each later one is preceded by
                // UNION.
                result.AppendWindowsLine(i != 0 ? "UNION" : string.Empty);
                SetChildConfigurationSubQuery(inputParams, result, childConfigurations[i], database);
                sqlCount++;
            }

            for (var i = 0; i < fileConfigurations.Count; i++)
            {
                var fileExtensions = GetFileExtensionsFromConfiguration(fileConfigurations[i]);
                if (fileExtensions.Count > 0)
                {
                    var fileTypeIds = GetFileTypeIds(fileExtensions);
                    if (fileTypeIds.Count > 0)
                    {
                        // A file subquery follows a UNION whenever a child subquery or an earlier
                        // file subquery was added before it.
                        result.AppendWindowsLine(sqlCount > 0 ? "UNION" : string.Empty);
                        var fileTypeIdsString = string.Join(",", fileTypeIds.ToArray());
                        // The key uses the file configuration's index, so each configuration gets
                        // its own parameter, such as @fileTypeIds0 and @fileTypeIds2.
                        var paramKey = $"@fileTypeIds{i.ToString(CultureInfo.InvariantCulture)}";
                        fileTypeIDs.Add(paramKey, fileTypeIdsString);
                        // The size limit is shared by all file subqueries, so it is added to the
                        // parameter map only once.
                        if (_maxFileSize != null && !fileTypeIDs.ContainsKey(MaxFileSizeParam))
                        {
                            fileTypeIDs.Add(MaxFileSizeParam, _maxFileSize);
                        }
                        SetFileConfigurationSubQuery(inputParams, result, fileConfigurations[i], database, paramKey);
                        sqlCount++;
                    }
                }
            }

            result.AppendWindowsLine("   ) ALL_RECORDS");
            result.AppendWindowsLine(" ) RES WHERE RES.ROW_INDEX BETWEEN @pageBeginNumber AND @pageEndNumber");

            return sqlCount > 0 ? result : null;
        }

        /// <summary>
        /// Passes DiscoveryPath a condition: the root row must be indexed and newer than its last
        /// modification, and the indexed row must be unindexed or stale. This finds roots that are
        /// themselves up to date but have pending children.
        /// </summary>
        private static void SetChildConfigurationSubQuery(InputParams inputParams, StringBuilder sqlQuery, ItemTypeConfiguration childConfiguration, InnovatorDatabase database)
        {
            var indexedBeforeCondition = GenerateIndexedBeforeCondition(inputParams, childConfiguration, database);
            var rawSql = string.Format(
                CultureInfo.InvariantCulture,
                "({0}.[INDEXED_ON] IS NOT NULL AND {0}.[INDEXED_ON] > {0}.[MODIFIED_ON]{2}) AND\r\n" +
                "\t\t\t\t\t\t({1}.[INDEXED_ON] IS NULL OR {1}.[INDEXED_ON] < {1}.[MODIFIED_ON]", ParsedDiscoveryPath.RootTableAlias, ParsedDiscoveryPath.IndexedTableAlias, indexedBeforeCondition);

            sqlQuery.Append(childConfiguration.DiscoveryPath.GetChildItemsQuery(database, rawSql));
        }

        private void SetFileConfigurationSubQuery(InputParams inputParams, StringBuilder sqlQuery, FileConfiguration fileConfiguration, InnovatorDatabase database, string fileTypeIds)
        {
            var indexedBeforeCondition = GenerateIndexedBeforeCondition(inputParams, fileConfiguration, database);
            // This fragment is concatenated into the format string below, so its {1} is replaced
            // with the indexed table alias like the other placeholders.
            var maxFileSizeCondition = _maxFileSize != null ? " AND {1}.file_size <= @max_size_value" : string.Empty;
            // Placeholders: {0} is the root alias, {1} the indexed alias, {2} the parameter name
            // holding the quoted id list passed to GenerateTableOfIDs, and {3} the indexed-before
            // condition.
            var rawSql = string.Format(
                CultureInfo.InvariantCulture,
                "({0}.[INDEXED_ON] IS NOT NULL AND {0}.[INDEXED_ON] > {0}.[MODIFIED_ON]{3}) "
                + "AND ({1}.[FILE_TYPE] in (SELECT [ID] FROM [innovator].[GenerateTableOfIDs]({2}))" + maxFileSizeCondition + ") AND\r\n" +
                "\t\t\t\t\t({1}.[INDEXED_ON] IS NULL OR {1}.[INDEXED_ON] < {1}.[MODIFIED_ON]", ParsedDiscoveryPath.RootTableAlias, ParsedDiscoveryPath.IndexedTableAlias, fileTypeIds, indexedBeforeCondition);

            sqlQuery.Append(fileConfiguration.DiscoveryPath.GetChildItemsQuery(database, rawSql));
        }

        internal static string GenerateIndexedBeforeCondition<T>(InputParams inputParams, T childConfiguration, InnovatorDatabase database)
            where T : ItemTypeConfiguration
        {
            var result = string.Empty;
            if (inputParams != null && inputParams.IndexedBeforeDateTime.HasValue && childConfiguration != null && database != null)
            {
                result = " AND @indexedBefore < " + ParsedDiscoveryPath.RootTableAlias + ".[INDEXED_ON]";
            }

            return result;
        }

        /// <summary>
        /// Does nothing for a null query. Otherwise it binds the window, the optional date and
        /// every collected file parameter as strings, then writes one Item per row with no
        /// file_type value.
        /// </summary>
        private static void ExecuteSqlForChildrenConfigurations(InputParams inputParams, StringBuilder buffer, InnovatorDatabase database, StringBuilder sqlQuery, Dictionary<string, string> fileTypeIDs)
        {
            if (sqlQuery != null)
            {
                var parameters = new InnovatorDBCommandParameterCollection()
                    .Add("@pageBeginNumber", InnovatorDataType.Integer, inputParams.PageBeginNumber)
                    .Add("@pageEndNumber", InnovatorDataType.Integer, inputParams.PageEndNumber);

                if (inputParams.IndexedBeforeDateTime != null)
                {
                    parameters.Add("@indexedBefore", InnovatorDataType.Date, inputParams.IndexedBeforeDateTime.Value);
                }

                foreach (var parameter in fileTypeIDs)
                {
                    parameters.Add(parameter.Key, InnovatorDataType.String, parameter.Value);
                }

                var dataset = InnovatorDatabase.ExecuteSelectCommand(database.CreateCommand(sqlQuery.ToString(), parameters));

                while (!dataset.Eof)
                {
                    var id = (string)dataset["root_id"];
                    // Null database dates become null here, and WriteItemsToXml then marks them
                    // with is_null="1".
                    var indexedOn = !(dataset["INDEXED_ON"] is DBNull) ? (DateTime?)dataset["INDEXED_ON"] : null;
                    var modifiedOn = !(dataset["MODIFIED_ON"] is DBNull) ? (DateTime?)dataset["MODIFIED_ON"] : null;
                    WriteItemsToXml(buffer, id, null, indexedOn, modifiedOn, inputParams.RootItemType);
                    dataset.MoveNext();
                }
            }
        }

        /// <summary>
        /// Writes each pending root row to the buffer and returns how many rows were written, which
        /// Main compares with PageSize. The File check is ordinal, so it is case-sensitive.
        /// </summary>
        private int FetchItemsFromRootTable(StringBuilder buffer, InputParams inputParams, string rootTableName, InnovatorDatabase database)
        {
            var resultsCount = 0;
            var isFile = string.Equals(inputParams.RootItemType, "File", StringComparison.Ordinal);

            ItemCriteria fileTypeCriteria = null;
            if (isFile && !string.IsNullOrEmpty(inputParams.FileTypeIds))
            {
                // The comma-separated file_type ids become an ItemCriteria. Its SqlClause goes
                // into the query text, and the criteria is also added to the parameters below.
                fileTypeCriteria = new ItemCriteria(_errorLookup, "file_type", inputParams.FileTypeIds.Split(','));
            }

            var query = GetSqlForGettingRootItems(rootTableName, inputParams, isFile, fileTypeCriteria);

            var parameters = new InnovatorDBCommandParameterCollection()
                  .Add("@pageBeginNumber", InnovatorDataType.Integer, inputParams.PageBeginNumber)
                  .Add("@pageEndNumber", InnovatorDataType.Integer, inputParams.PageEndNumber);

            if (inputParams.IndexedBeforeDateTime != null)
            {
                parameters.Add("@indexedBefore", InnovatorDataType.Date, inputParams.IndexedBeforeDateTime.Value);
            }

            if (fileTypeCriteria != null)
            {
                parameters.Add(fileTypeCriteria);
            }

            // Added under the same conditions that make GetSqlForGettingRootItems write file_size
            // <= @max_size_value, so the query text and its parameters stay in step.
            if (isFile && !string.IsNullOrEmpty(_maxFileSize))
            {
                parameters.Add(MaxFileSizeParam, InnovatorDataType.String, _maxFileSize);
            }

            var rootItemsResultSet = InnovatorDatabase.ExecuteSelectCommand(database.CreateCommand(query, parameters));

            while (!rootItemsResultSet.Eof)
            {
                var id = (string)rootItemsResultSet["ID"];
                var indexedOn = !(rootItemsResultSet["INDEXED_ON"] is DBNull) ? (DateTime?)rootItemsResultSet["INDEXED_ON"] : null;
                var modifiedOn = !(rootItemsResultSet["MODIFIED_ON"] is DBNull) ? (DateTime?)rootItemsResultSet["MODIFIED_ON"] : null;
                var fileType = isFile ? (rootItemsResultSet["FILE_TYPE"] is DBNull ? string.Empty : (string)rootItemsResultSet["FILE_TYPE"]) : string.Empty;
                WriteItemsToXml(buffer, id, fileType, indexedOn, modifiedOn, inputParams.RootItemType);
                resultsCount++;
                rootItemsResultSet.MoveNext();
            }

            return resultsCount;
        }

        /// <summary>
        /// Counts pending rows in the given table; if several rows were returned, the value from
        /// the last row is kept.
        /// </summary>
        private static int GetRootItemCount(string rootTableName, DateTime? indexedBeforeDateTime, InnovatorDatabase database)
        {
            var count = 0;
            // With a date supplied, rows indexed before it also count as pending.
            var query = "SELECT COUNT([ID]) ITEMS_COUNT FROM " + database.QuoteName(rootTableName) + " WHERE ([INDEXED_ON] IS NULL OR [MODIFIED_ON] > [INDEXED_ON])" + (indexedBeforeDateTime.HasValue ? " OR @indexedBefore > [INDEXED_ON]" : string.Empty);

            var parameters = new InnovatorDBCommandParameterCollection();
            if (indexedBeforeDateTime.HasValue)
            {
                parameters.Add("@indexedBefore", InnovatorDataType.Date, indexedBeforeDateTime.Value);
            }

            var dataset = database.ExecuteSelectCommand(query, parameters);
            while (!dataset.Eof)
            {
                count = (int)dataset["ITEMS_COUNT"];
                dataset.MoveNext();
            }

            return count;
        }

        private string GetSqlForGettingRootItems(string rootTableName, InputParams inputParams, bool isFile, ItemCriteria fileTypeCriteria)
        {
            var indexedBeforeDateTime = inputParams.IndexedBeforeDateTime;
            var neededColumns = new List<string> { "[ID]", "[INDEXED_ON]", "[MODIFIED_ON]" };
            var fileTypeConditionIfNeeded = string.Empty;

            if (isFile)
            {
                neededColumns.Add("[FILE_TYPE]");
                if (!string.IsNullOrEmpty(inputParams.FileTypeIds))
                {
                    // fileTypeCriteria is non-null exactly when isFile and FileTypeIds is
                    // non-empty, the same test FetchItemsFromRootTable used to create it.
                    fileTypeConditionIfNeeded = " AND " + fileTypeCriteria.SqlClause;
                }
                if (!string.IsNullOrEmpty(_maxFileSize))
                {
                    fileTypeConditionIfNeeded += " AND file_size <= @max_size_value";
                }
            }

            var sql = new StringBuilder();
            sql.Append("SELECT {0} \n");
            sql.Append("FROM   (SELECT {0}, \n");
            sql.Append("               RN = Row_number() \n");
            sql.Append("                      OVER( \n");
            sql.Append("                        ORDER BY [ID]) \n");
            sql.Append("        FROM   {1} \n");
            sql.Append("        WHERE  ([INDEXED_ON] IS NULL \n");
            sql.Append("                OR [INDEXED_ON] < [MODIFIED_ON]");
            if (indexedBeforeDateTime.HasValue)
            {
                sql.Append("                OR @indexedBefore > [INDEXED_ON]");
            }
            sql.Append(") {2}) SUBQUERY \n");
            sql.Append("WHERE  SUBQUERY.[RN] BETWEEN @pageBeginNumber AND @pageEndNumber");
            return string.Format(CultureInfo.InvariantCulture, sql.ToString(), string.Join(",", neededColumns), rootTableName, fileTypeConditionIfNeeded);
        }

        /// <summary>
        /// Appends one Item fragment with type, id, indexed_on, modified_on and, for File only,
        /// file_type. Dates use the invariant format yyyy-MM-ddTHH:mm:ss with no zone or fraction;
        /// a null date gives an empty element with is_null="1".
        /// </summary>
        private static void WriteItemsToXml(StringBuilder buffer, string id, string fileType, DateTime? indexedOn, DateTime? modifiedOn, string type)
        {
            TextWriter stringWriter = new StringWriter(buffer, CultureInfo.InvariantCulture);
            try
            {
                using (XmlWriter writer = new XmlTextWriter(stringWriter))
                {
                    // ReSharper disable once RedundantAssignment
                    stringWriter = null;

                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("type", type);
                    writer.WriteAttributeString("id", id);

                    writer.WriteStartElement("indexed_on");
                    if (indexedOn.HasValue)
                    {
                        writer.WriteString(indexedOn.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        writer.WriteAttributeString("is_null", "1");
                    }

                    writer.WriteEndElement();

                    writer.WriteStartElement("modified_on");
                    if (modifiedOn.HasValue)
                    {
                        writer.WriteString(modifiedOn.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        writer.WriteAttributeString("is_null", "1");
                    }

                    writer.WriteEndElement();

                    if (string.Equals(type, "File", StringComparison.Ordinal))
                    {
                        writer.WriteElementString("file_type", fileType);
                    }

                    writer.WriteEndElement();
                }
            }
            finally
            {
                stringWriter?.Dispose();
            }
        }

        /// <summary>
        /// Reads an optional indexed_before child element, parsed with the invariant culture; text
        /// that is present but not a date makes DateTime.Parse throw.
        /// </summary>
        private static DateTime? GetIndexedBeforeTime(XmlElement itemNd)
        {
            var indexedBeforeNode = itemNd.SelectSingleNode("indexed_before");
            if (indexedBeforeNode != null)
            {
                var indexedBeforeTime = indexedBeforeNode.InnerText;
                return DateTime.Parse(indexedBeforeTime, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Mutable request state shared by the query builders. ReInitInputParams changes
        /// PageBeginNumber and PageEndNumber in place before the child query runs.
        /// </summary>
        internal class InputParams
        {
            public int PageSize { get; set; }
            public int Page { get; set; }
            public int PageBeginNumber { get; set; }
            public int PageEndNumber { get; set; }
            public DateTime? IndexedBeforeDateTime { get; set; }
            public string RootItemType { get; set; }
            public string FileTypeIds { get; set; }
        }
    }
}

/*
 * Loads every row of the ES_CRAWLER table into a cacheable dictionary of crawler records keyed by
 * ID. CrawlerInfo maps one reader row and turns database nulls into empty strings. CrawlerInfoList
 * runs the query in its private constructor, which is reached only through GetInstance, and keeps
 * the loaded IDs so the cache can ask which items it depends on. GetKey and
 * GetItemTypeDependencies share one constant cache identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.IOME;
using System.Data.Common;

namespace Aras.Server.Core
{
    internal class CrawlerInfo
    {
        public string Id { get; }
        public string Type { get; }
        public string Params { get; }
        public string AgentId { get; }

        /// <summary>
        /// The reader must be positioned on a row that has the four named columns, and a non-null
        /// value that is not a string throws on the cast.
        /// </summary>
        public CrawlerInfo(DbDataReader rs)
        {
            Id = rs["ID"] is DBNull ? string.Empty : (string)rs["ID"];
            Type = rs["CRAWLER_TYPE"] is DBNull ? string.Empty : (string)rs["CRAWLER_TYPE"];
            Params = rs["CRAWLER_PARAMETERS"] is DBNull ? string.Empty : (string)rs["CRAWLER_PARAMETERS"];
            AgentId = rs["CRAWLER_AGENT"] is DBNull ? string.Empty : (string)rs["CRAWLER_AGENT"];
        }
    }

    internal class CrawlerInfoList : ICacheable
    {
        private const string CrawlerInfoCacheId = "321B1EF96FAB4E70B32ED582AB971EDE";
        private readonly Dictionary<string, CrawlerInfo> _byId;
        private readonly string[] _idsToUpdate;

        /// <summary>
        /// Returns the ID of each loaded row in reader order.
        /// </summary>
        public string[] GetGuidsItemDependsOn() => _idsToUpdate;

        internal static CacheItemTypeRegion GetItemTypeDependencies()
        {
            return new CacheItemTypeRegion(new[] { "ES_CRAWLER" }, CrawlerInfoCacheId);
        }

        internal static ArrayList GetKey()
        {
            return new ArrayList
            {
                "GetCrawlersInfoFromCache",
                CrawlerInfoCacheId,
            };
        }

        public IDictionary<string, CrawlerInfo> ById => _byId;

        internal static CrawlerInfoList GetInstance(InnovatorDatabase connection)
        {
            return new CrawlerInfoList(connection);
        }

        private CrawlerInfoList(InnovatorDatabase connection)
        {
            _byId = new Dictionary<string, CrawlerInfo>();
            List<string> idsToUpdate = new List<string>();

            using (DbCommand command = connection.CurrentConnection.CreateCommand())
            {
                // The query runs on the connection's current transaction and appends the isolation
                // hints that the database object supplies for cache queries.
                command.CommandText = "SELECT [ID],[CRAWLER_AGENT],[CRAWLER_TYPE],[CRAWLER_PARAMETERS] FROM [ES_CRAWLER]" + connection.GetIsolationLevelSqlHintsForCacheQueries(true);
                command.Transaction = connection.CurrentTransaction;
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var item = new CrawlerInfo(reader);

                    // A repeated ID overwrites the earlier dictionary entry but is still added to
                    // the ID list a second time.
                    _byId[item.Id] = item;
                    idsToUpdate.Add(item.Id);
                }
            }

            _idsToUpdate = idsToUpdate.ToArray();
        }
    }
}

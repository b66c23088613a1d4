using System;
using System.Globalization;
using System.Security;
using Aras.IOM;
using Aras.IOME;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// Hosts constant definitions for ES
    /// </summary>
    internal static class EsConstants
    {
        /// <summary>
        /// HardcodeIndexedTypePoly
        /// </summary>
        public const string HardcodeIndexedTypePoly = "6CA4549A27714F83A0CD98F5C81CEC61";

        /// <summary>
        /// HardcodeVersionedPropertyPoly
        /// </summary>
        public const string HardcodeVersionedPropertyPoly = "A3CF9A03DAA64546A32EF2156A7ED79C";

        /// <summary>
        /// HardcodeTrackingRelationshipPoly
        /// </summary>
        public const string HardcodeTrackingRelationshipPoly = "7E173771D11946369309D7CE7E8BD92D";

        /// <summary>
        /// ItemTypeIndexedConfiguration
        /// </summary>
        public const string ItemTypeIndexedConfiguration = "ES_IndexedConfiguration";

        /// <summary>
        /// ItemTypeIndexedType
        /// </summary>
        public const string ItemTypeIndexedType = "ES_IndexedType";

        /// <summary>
        /// ItemTypeIndexedConfigurationType
        /// </summary>
        public const string ItemTypeIndexedConfigurationType = "ES_IndexedConfigurationType";

        /// <summary>
        /// ItemTypeIndexedFile
        /// </summary>
        public const string ItemTypeIndexedFile = "ES_IndexedFile";

        /// <summary>
        /// ItemTypeIndexedProperty
        /// </summary>
        public const string ItemTypeIndexedProperty = "ES_IndexedProperty";

        /// <summary>
        /// ItemTypeIndexQueue
        /// </summary>
        public const string ItemTypeIndexQueue = "ES_IndexQueue";

        /// <summary>
        /// PropertyId
        /// </summary>
        public const string PropertyId = "id";

        /// <summary>
        /// PropertySourceId
        /// </summary>
        public const string PropertySourceId = "source_id";

        /// <summary>
        /// PropertyRelatedId
        /// </summary>
        public const string PropertyRelatedId = "related_id";

        /// <summary>
        /// PropertyName
        /// </summary>
        public const string PropertyName = "name";

        /// <summary>
        /// PropertyRootType
        /// </summary>
        public const string PropertyRootType = "root_type";

        /// <summary>
        /// PropertyIndexedType
        /// </summary>
        public const string PropertyIndexedType = "indexed_type";

        /// <summary>
        /// PropertyDiscoveryPath
        /// </summary>
        public const string PropertyDiscoveryPath = "discovery_path";

        /// <summary>
        /// PropertyExtensions
        /// </summary>
        public const string PropertyExtensions = "extensions";

        /// <summary>
        /// PropertyPropertyName
        /// </summary>
        public const string PropertyPropertyName = "property_name";

        /// <summary>
        /// PropertyIsSearch
        /// </summary>
        public const string PropertyIsSearch = "is_search";

        /// <summary>
        /// PropertyIsFacet
        /// </summary>
        public const string PropertyIsFacet = "is_facet";

        /// <summary>
        /// PropertyIsUi
        /// </summary>
        public const string PropertyIsUi = "is_ui";

        /// <summary>
        /// PropertyIndexedOn
        /// </summary>
        public const string PropertyIndexedOn = "indexed_on";

        /// <summary>
        /// EsFileCrawlerType
        /// </summary>
        public const string EsFileCrawlerType = "ESFILECRAWLER";

        /// <summary>
        /// ESQueueCrawlerType
        /// </summary>
        public const string ESQueueCrawlerType = "ESQUEUECRAWLER";

        /// <summary>
        /// EsActionDeleteIndexed
        /// </summary>
        public const string EsActionDeleteIndexed = "Delete";

        /// <summary>
        /// EsActionDeleteRoot
        /// </summary>
        public const string EsActionDeleteRoot = "Delete Root";

        /// <summary>
        /// DateTimePattern
        /// </summary>
        public const string DateTimePattern = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// User id for ES Admin group.
        /// </summary>
        public const string UserIdEsAdmin = "1B88CFE00D91445E97FF345C3DF14BE4";

        /// <summary>
        /// Creates time string in format suitable for comparisons in Solr.
        /// </summary>
        public static string ToEsFormat(this DateTime dateTime)
        {
            // Converts to UTC before formatting, so values match regardless of server time zone;
            // the pattern has no fraction or offset, e.g. 2024-03-05 14:07:09.250 local at UTC+1
            // becomes "2024-03-05T13:07:09".
            return dateTime.ToUniversalTime().ToString(DateTimePattern, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates an item of type ES_IndexQueue.
        /// </summary>
        public static Item CreateIndexedQueueItem(Innovator innovator, ItemTypeConfiguration itemTypeConfiguration, string rootId, string indexedId, string action, string fileType)
        {
            // The queue item is built for an "add" action; the caller decides when it is applied.
            var item = innovator.newItem(ItemTypeIndexQueue, "add");
            // newItem assigns an id attribute; dropping it lets the server generate a fresh id on
            // add instead of reusing the client-side one.
            item.node.RemoveAttribute(PropertyId);//remove id attribute to generate new id

            item.setProperty("indexed_id", indexedId);
            item.setProperty("root_id", rootId);
            // Requires itemTypeConfiguration.IndexedConfiguration.RootType to be set, otherwise
            // this throws.
            item.setProperty(PropertyRootType, itemTypeConfiguration.IndexedConfiguration.RootType.Name);
            item.setProperty("operation_type", action);
            // this is needed for File Crawler
            item.setProperty("indexed_indexed_on", DateTime.Now.ToEsFormat());
            item.setProperty("status", "Not Started");
            // A file type qualifies the indexed type as "Name:fileType", e.g. "File:PDF"; empty or
            // null keeps the bare type name.
            if (!string.IsNullOrEmpty(fileType))
            {
                item.setProperty(PropertyIndexedType, itemTypeConfiguration.IndexedType.Name + ":" + fileType);
            }
            else
            {
                item.setProperty(PropertyIndexedType, itemTypeConfiguration.IndexedType.Name);
            }
            
            return item;
        }
    }
}

using System;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    /// <summary>
    /// Reads item type metadata as XML documents.
    /// </summary>
    internal interface IItemsMetadataService
    {
        /// <summary>
        /// Return list of item type metadata by item type name
        /// </summary>
        XmlDocument GetItemsTypeMetadata(string type);

        /// <summary>
        /// Builds document with item type names that was modified after specific date.
        /// </summary>
        XmlDocument GetItemsDateMetadata(DateTime cachedDate);
    }
}

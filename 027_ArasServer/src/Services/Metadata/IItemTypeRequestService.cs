/*
 * Fetches item type XML by id, by name, for several ids at once with optional query parameters, or
 * through a caller-supplied function that produces the request text.
 */
using Aras.Server.Core;
using Aras.Server.Models;
using Aras.Server.OData;
using System;
using System.Xml;

namespace Aras.Server.Services.Metadata
{
    internal interface IItemTypeRequestService
    {
        XmlDocument ProcessAggregatedRequest(
            string[] itemTypeIds,
            MetadataRequestQueryParams requestQueryParams = null);

        XmlDocument GetItemById(string itemTypeId);

        XmlDocument GetItemByName(string itemTypeName);

        XmlDocument GetItemTypeByXmlRequest(Func<string> requestAction);
    }
}

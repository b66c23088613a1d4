/*
 * Mediator request carrying item nodes, an item getter, depth flags and a cache, answered with
 * aggregation item groups.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetItemsGroups(IGetItem GetItem, XmlNodeList Items, bool IsItemDepthRequired, bool IsFileDepthRequired, FeedTemplateCache FeedTemplateCache) : IAction<List<AggregationItemsGroup>>;
}

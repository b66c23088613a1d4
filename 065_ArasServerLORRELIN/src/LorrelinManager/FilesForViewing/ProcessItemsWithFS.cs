/*
 * Declares an immutable action record bundling aggregation data, a type string, XML node lists
 * keyed by string, and selector ids.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.LORRELIN;

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing
{
    internal sealed record ProcessItemsWithFS(AggregationData AggrDataItem, string FsType, Dictionary<string, List<XmlNode>> ItemsDict, List<string> FileSelectorsIds) : IAction;
}

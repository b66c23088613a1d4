/*
 * Declares one immutable action record carrying a reference, an id list and flags, with
 * XmlNodeList as its declared result type.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

internal sealed record GetItemsByReference(string Reference, string FunctionResult, string ItemTypeName, List<string> IdList, bool ForFeedOnly) : IAction<XmlNodeList>;

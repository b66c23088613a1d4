/*
 * Action with no result that carries a response XML document, a file id, a keyed name and item
 * tuples in the same shape as GetWhereUsed's result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.Helpers;

public sealed record WriteResultToResponse( XmlDocument ResponseDom, string FileId, string FileKeyedName, IEnumerable<(string Index, string Id, string ClassId, string ClassLabel, string ItemLabel)> ContainerItems ) : IAction;

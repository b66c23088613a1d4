/*
 * Mediator request pairing an ItemTypeInfo with a list of id strings; its declared result type is
 * a sequence of strings.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions;

public sealed record GetCurrentItemsVersionsIds(ItemTypeInfo ItemType, List<string> Ids)
    : IAction<IEnumerable<string>>;

/*
 * Mediator request holding a dictionary of string keys to string lists; its declared result type
 * is a list of strings.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Items;

public sealed record GetItemsToSelect(
    Dictionary<string, List<string>> ItemTypeIdItemId) : IAction<List<string>>;

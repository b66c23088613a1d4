/*
 * Request that pairs a reference string with string-to-string variables; its handler returns a
 * string.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

/// <summary>
/// Record equality compares the Variables dictionary by reference, not by its entries.
/// </summary>
internal sealed record PrepareVariablesInReference(
    string Reference,
    Dictionary<string, string> Variables) : IAction<string>;

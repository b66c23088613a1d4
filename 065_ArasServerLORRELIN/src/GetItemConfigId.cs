namespace Aras.Server.LORRELIN;

using System;
using Aras.Mediator;

/// <summary>
/// Represents a command to get Id of readonly configuration of Item.
/// </summary>
/// <param name="Type">Type name of item to get.</param>
/// <param name="Id">Id of item to get.</param>
internal sealed record GetItemConfigId(string Type, string Id) : IAction<string>;

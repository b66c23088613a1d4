namespace Aras.Server.LORRELIN;

using System;
using Aras.Mediator;

/// <summary>
/// Represents a command to get helper related to all Properties
/// of Item.
/// </summary>
/// <param name="Type">Type name of item to get.</param>
/// <param name="Id">Id of item to get.</param>
/// <param name="Select">Select value.</param>
internal sealed record GetItemPropertyHelper(string Type, string Id, string Select) : IAction<string>;

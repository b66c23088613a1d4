/*
 * Declares an action that takes a list of strings and yields one string.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Lorrelin.LorrelinManager;
internal sealed record GetStringForRequest(List<string> List) : IAction<string>;

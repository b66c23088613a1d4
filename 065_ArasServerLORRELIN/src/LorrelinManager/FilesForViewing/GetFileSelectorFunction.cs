/*
 * Declares the mediator request whose handler returns a table mapping function names to file
 * selector handlers.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Lorrelin.FileSelectorParsing;

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing
{
    internal sealed record GetFileSelectorFunction : IAction<Dictionary<string, FunctionHandler>>;
}

/*
 * Mediator action that pairs source syntax with FunctionHandlers keyed by string, answered by a
 * FileSelector.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.FileSelectorParsing;

internal sealed record Parse(string OriginalSyntax, Dictionary<string, FunctionHandler> FunctionHandlers) : IAction<FileSelector>;

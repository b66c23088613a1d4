/*
 * Mediator action that holds one value string, answered by a string.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList;

internal sealed record TrimQuotedValue(string Value) : IAction<string>;

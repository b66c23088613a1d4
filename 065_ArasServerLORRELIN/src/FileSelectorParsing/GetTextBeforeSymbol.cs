/*
 * Mediator action that carries a text, a path length, an end symbol and a start position, answered
 * by a string-int pair.
 */
using System;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.FileSelectorParsing;

internal sealed record GetTextBeforeSymbol(string Text, int PathLength, char EndSymbol, int StartPosition) : IAction<Tuple<string, int>>;

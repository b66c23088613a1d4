/*
 * Mediator action that holds one parameter string, answered by a pair of integers.
 */
using System;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList;

internal sealed record GetOperatorPosAndLength(string Param) : IAction<Tuple<int, int>>;

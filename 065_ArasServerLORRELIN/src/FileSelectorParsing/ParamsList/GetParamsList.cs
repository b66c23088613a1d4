/*
 * Mediator action that holds a parameters string, answered by a list of FunctionParam values.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.FileSelectorParsing.ParamsList;

internal sealed record GetParamsList(string ParamsStr) : IAction<List<FunctionParam>>;

namespace Aras.Server.LORRELIN;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

/// <summary>
/// Represents a command to read data from database.
/// </summary>
/// <param name="DataSet">Data set to read.</param>
internal sealed record ReadData(IInnovatorDataSet DataSet) : IAction<string>;

namespace Aras.Server.LORRELIN;

using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

/// <summary>
/// Represents a command to get item from database.
/// </summary>
/// <param name="InDom">Document with items.</param>
internal sealed record GetDataFromDb(XmlDocument InDom) : IAction<InnovatorDataSet>;

/*
 * Fills the GetMetadataInfoDates part of a result: asks the action processor for generated SQL and
 * parameters, runs that select on the inner database, and appends an empty GetMetadataInfoDates
 * element to the result items. It then dispatches ReadMetadataDates, which writes the rows into
 * that element.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Client.SoapActions;

internal sealed class SetMetadataDatesHandler(IDatabase database, IActionProcessor actionProcessor) : IActionHandler<SetMetadataDates, XmlElement>
{
    private const string GetMetadataInfoDates = "GetMetadataInfoDates";
    private readonly IDatabase _database = database;
    private readonly IActionProcessor _actionProcessor = actionProcessor;

    public XmlElement Invoke(SetMetadataDates action)
    {
        var generatedSqlAndParams = _actionProcessor.Process(new GenerateSqlAndParams());
        var sql = generatedSqlAndParams.Item1;
        var parameters = generatedSqlAndParams.Item2;

        var rows = _database.InnDatabase.ExecuteSelectCommand(sql, parameters);
        XmlElement itemElem = action.OutDom.CreateElement(GetMetadataInfoDates);
        // Attached before it is filled, so the element sits in the result even when no rows come
        // back.
        action.ResultItemsElement.AppendChild(itemElem);

        _actionProcessor.Process(new ReadMetadataDates(rows, action.OutDom, itemElem));
        // Returns the parent items element, not the new child.
        return action.ResultItemsElement;
    }
}

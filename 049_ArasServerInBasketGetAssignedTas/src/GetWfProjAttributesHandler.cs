/*
 * Resolves display attributes for a workflow activity id. A DFMEA lookup is tried first, and a
 * Process Planner lookup only when that returns no row. The found row gives the keyed name, the id
 * and a part keyed name, and the part keyed name is then turned into a part number. If neither
 * lookup returns a row, all four values are empty strings.
 */
namespace Aras.Server.InBasket.GetAssignedTasksInternal;
#nullable enable
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;
using System.Data;

internal sealed class GetWfProjAttributesHandler(IActionProcessor actionProcessor) : IActionHandler<GetWfProjAttributes, (string ActKeyedName, string ActType, string ItemId, string PartNumber)>
{
    private readonly IActionProcessor _actionProcessor = actionProcessor;

    public (string ActKeyedName, string ActType, string ItemId, string PartNumber) Invoke(GetWfProjAttributes action)
    {
        var actId = action.ActID;
        var actKeyedName = string.Empty;
        var itemId = string.Empty;
        var actType = string.Empty;
        var partKeyedName = string.Empty;
        var rs = _actionProcessor.Process(new SelectDFMEA(actId));
        if (!rs.Eof)
        {
            (actKeyedName, itemId, partKeyedName) = ExtractAttrs(rs);
            actType = "DFMEA";
        }
        else
        {
            rs = _actionProcessor.Process(new SelectProcesPlanner(actId));
            if (!rs.Eof)
            {
                (actKeyedName, itemId, partKeyedName) = ExtractAttrs(rs);
                actType = "Process Planner";
            }
        }

        // An empty part keyed name skips the lookup. If GetPartItemNumber returns null, the keyed
        // name itself stands as the part number.
        var partNumber = string.IsNullOrEmpty(partKeyedName)
            ? partKeyedName
            : _actionProcessor.Process(new GetPartItemNumber(partKeyedName)) ?? partKeyedName;

        return (actKeyedName, actType, itemId, partNumber);
    }

    /// <summary>
    /// Reads only the current row. "part" wins over "part_family", and when both are null the part
    /// keyed name is empty.
    /// </summary>
    private static (string Name, string Id, string PartKeyedName) ExtractAttrs(IInnovatorDataSet rs)
    {
        var name = rs.GetValue<string>("keyed_name");
        var id = rs.GetValue<string>("id");
        var partKeyedName = string.Empty;
        if (!rs.IsNull("part"))
        {
            partKeyedName = rs.GetValue<string>("part");
        }
        else if (!rs.IsNull("part_family"))
        {
            partKeyedName = rs.GetValue<string>("part_family");
        }

        return (name, id, partKeyedName);
    }
}

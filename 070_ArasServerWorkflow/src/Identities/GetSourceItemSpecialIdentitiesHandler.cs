/*
 * Finds the special identities for the item a workflow process is attached to. It reads that
 * item's type id and item id from the WORKFLOW link table. It then hands them to the
 * GetSpecialIdentitiesId action, which does the owner and creator lookups.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Identities;

#nullable enable

namespace Aras.Server.Workflow.Identities
{
  internal sealed class GetSourceItemSpecialIdentitiesHandler : IActionHandler<GetSourceItemSpecialIdentities, SpecialIdentities>
  {
    private readonly IDatabase _database;
    private readonly IActionProcessor _actionProcessor;

    public GetSourceItemSpecialIdentitiesHandler(IDatabase database, IActionProcessor actionProcessor)
    {
      _database = database;
      _actionProcessor = actionProcessor;
    }

    public SpecialIdentities Invoke(GetSourceItemSpecialIdentities action)
    {
      // TOP is bound to 1 through @int_1, so at most one link row is read even if several rows
      // point at the same process.
      var sqlSourceId = "SELECT TOP (@int_1) source_type, source_id FROM " + _database.InnDatabase.GetTableName("WORKFLOW") + "WHERE related_id = @wid";

      InnovatorDBCommandParameterCollection parms = new InnovatorDBCommandParameterCollection();
      parms.Add("@wid", InnovatorDataType.Id, action.ProcessId);
      parms.Add("@int_1", InnovatorDataType.Integer, 1);

      IInnovatorDataSet rs = _database.InnDatabase.ExecuteSelectCommand(sqlSourceId, parms);

      // source_type holds the attached item's ItemType id and source_id holds the item id; they
      // go, in that order, into the next action.
      string typeId = rs.GetValue<string>("source_type");
      string idenId = rs.GetValue<string>("source_id");

      return _actionProcessor.Process(new GetSpecialIdentitiesId(typeId, idenId));
    }
  }
}

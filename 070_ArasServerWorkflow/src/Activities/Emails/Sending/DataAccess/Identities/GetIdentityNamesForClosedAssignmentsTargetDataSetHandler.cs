/*
 * Uses the same join as the all-assignments query but keeps only assignments that have a closed_on
 * value. This gives the distinct names of identities that have closed their assignment on the
 * activity.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

  internal sealed class GetIdentityNamesForClosedAssignmentsTargetDataSetHandler : 
    IActionHandler<GetIdentityNamesForClosedAssignmentsTargetDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;

    public GetIdentityNamesForClosedAssignmentsTargetDataSetHandler(IDatabase database)
    {
      this._database = database;
    }

    public IInnovatorDataSet Invoke(GetIdentityNamesForClosedAssignmentsTargetDataSet action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      var collection = new InnovatorDBCommandParameterCollection();
      // Both filters must hold together, so an open enabled assignment and a closed disabled one
      // are both left out. An identity with several closed assignments still appears only once.
      var selectCommand = " SELECT DISTINCT [i].[name]  FROM " + innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT") + " AS [a], " + innovatorDatabase.GetTableName("IDENTITY") + " AS [i]  WHERE [a].[source_id]=@id AND [a].[related_id]=[i].[id]    AND [a].[is_disabled] = @is_disabled AND [a].[closed_on] IS NOT NULL";
      collection.Add("@id", InnovatorDataType.Id, (object) action.ActivityId);
      collection.Add("@is_disabled", InnovatorDataType.Decimal, (object) "0");
      return innovatorDatabase.ExecuteSelectCommand(selectCommand, collection);
    }
  }
}

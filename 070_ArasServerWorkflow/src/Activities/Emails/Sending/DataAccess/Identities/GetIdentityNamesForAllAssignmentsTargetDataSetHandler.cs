/*
 * Returns the names of identities assigned to one activity by joining assignment rows to identity
 * rows and skipping disabled assignments. DISTINCT collapses an identity assigned more than once
 * into a single row.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

  internal sealed class GetIdentityNamesForAllAssignmentsTargetDataSetHandler : 
    IActionHandler<GetIdentityNamesForAllAssignmentsTargetDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;

    public GetIdentityNamesForAllAssignmentsTargetDataSetHandler(IDatabase database)
    {
      this._database = database;
    }

    public IInnovatorDataSet Invoke(GetIdentityNamesForAllAssignmentsTargetDataSet action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      var collection = new InnovatorDBCommandParameterCollection();
      var selectCommand = " SELECT DISTINCT [i].[name]  FROM " + innovatorDatabase.GetTableName("ACTIVITY_ASSIGNMENT") + " AS [a], " + innovatorDatabase.GetTableName("IDENTITY") + " AS [i]  WHERE [a].[source_id] = @id AND [a].[related_id]=[i].[id]  AND [a].[is_disabled] = @is_disabled";
      collection.Add("@id", InnovatorDataType.Id, (object) action.ActivityId);
      // The flag is passed as the string "0" typed as Decimal, so only assignments whose
      // is_disabled equals zero match. A null is_disabled fails the equality and is excluded as
      // well.
      collection.Add("@is_disabled", InnovatorDataType.Decimal, "0");
      return innovatorDatabase.ExecuteSelectCommand(selectCommand, collection);
    }
  }
}

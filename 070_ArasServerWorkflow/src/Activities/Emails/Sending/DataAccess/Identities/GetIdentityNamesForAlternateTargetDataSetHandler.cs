/*
 * Looks up the name of a single identity, the alternate identity carried by the action, and
 * returns the row set unchanged.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess.Identities
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

  internal sealed class GetIdentityNamesForAlternateTargetDataSetHandler : 
    IActionHandler<GetIdentityNamesForAlternateTargetDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;

    public GetIdentityNamesForAlternateTargetDataSetHandler(IDatabase database)
    {
      this._database = database;
    }

    public IInnovatorDataSet Invoke(GetIdentityNamesForAlternateTargetDataSet action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      var collection = new InnovatorDBCommandParameterCollection();
      var selectCommand = "SELECT [name] FROM " + innovatorDatabase.GetTableName("IDENTITY") + " WHERE [id]=@id";
      collection.Add("@id", InnovatorDataType.Id, (object) action.AlternateIdentity);
      // An id that matches nothing yields an empty set, not an error, so callers need to check for
      // end of data before reading the name.
      return innovatorDatabase.ExecuteSelectCommand(selectCommand, collection);
    }
  }
}

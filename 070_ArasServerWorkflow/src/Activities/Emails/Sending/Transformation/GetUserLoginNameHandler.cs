/*
 * Reads one user's login name by id. It returns null instead of failing when the user row is
 * missing or its login_name is null.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.Transformation
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation;

  internal sealed class GetUserLoginNameHandler : IActionHandler<GetUserLoginName, string>
  {
    private readonly IDatabase _database;

    public GetUserLoginNameHandler(IDatabase database)
    {
      this._database = database;
    }

    public string Invoke(GetUserLoginName action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      var sql = "SELECT login_name FROM " + innovatorDatabase.GetTableName("USER") + " WHERE id=@id";
      var collection = new InnovatorDBCommandParameterCollection();
      collection.Add("@id", InnovatorDataType.Id, action.UserId);
      var dataSet = innovatorDatabase.ExecuteSelectCommand(sql, collection);
      // Eof is tested first so that IsNull and GetValue run only when a row exists. For example,
      // an unknown id gives Eof true and the method returns null.
      return !dataSet.Eof && !dataSet.IsNull("login_name") ? dataSet.GetValue<string>("login_name") : (string) null;
    }
  }
}

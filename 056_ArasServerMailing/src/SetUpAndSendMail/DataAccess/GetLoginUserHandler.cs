/*
 * Resolves a user id to that user's login name with a parameterized SQL select on the USER table,
 * using the transaction manager's database. If no row matches, it throws the error looked up as
 * SendEmail_UserNotFound. If the row's login_name is NULL, the id is returned unchanged.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;

namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

internal sealed class GetLoginUserHandler(IErrorLookup errorLookup, ITransactionManager transactionManager)
    : IActionHandler<GetLoginUser, string>
{
  private readonly ITransactionManager _transactionManger = transactionManager;
  private readonly IErrorLookup _errorLookup = errorLookup;

  public string Invoke(GetLoginUser action)
  {
    string fromUser = action.fromUser;

    IInnovatorDatabase innovatorDatabase = _transactionManger.InnovatorDatabase;

    var values = new InnovatorDBCommandParameterCollection();
    // The id is bound as an Item-typed parameter instead of being concatenated into the SQL text.
    values.Add("@id", InnovatorDataType.Item, fromUser);

    // The physical table name comes from the database object, not from a literal.
    string commandText = "SELECT login_name FROM "
        + innovatorDatabase.GetTableName("USER")
        + " WHERE id=@id";

    IInnovatorDataSet innovatorDataSet =
        innovatorDatabase.ExecuteSelectCommand(commandText, values);

    if (!innovatorDataSet.Eof)
    {
      if (!innovatorDataSet.IsNull("login_name"))
      {
        fromUser = innovatorDataSet.GetValue<string>("login_name");
      }
    }
    else
    {
      throw new InnovatorServerException(_errorLookup.Lookup("SendEmail_UserNotFound"));
    }

    return fromUser;
  }
}

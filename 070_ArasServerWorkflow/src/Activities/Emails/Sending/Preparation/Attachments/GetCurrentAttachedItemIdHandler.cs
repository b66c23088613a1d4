/*
 * Takes a list of attached items and builds a parameterised IN query over their ids against the
 * table named by the action. It returns the id of a row among them whose is_current flag matches
 * the constant One.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.Preparation.Attachments
{
  using System;
  using System.Linq;
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments;

  internal sealed class GetCurrentAttachedItemIdHandler : 
    IActionHandler<GetCurrentAttachedItemId, string>
  {
    private readonly IDatabase _database;

    public GetCurrentAttachedItemIdHandler(IDatabase database)
    {
      _database = database;
    }

    public string Invoke(GetCurrentAttachedItemId action)
    {
      WorkflowAttachedItem[] items = action.WorkflowAttachedItems;
      var innovatorDatabase = this._database.InnDatabase;
      var collection = new InnovatorDBCommandParameterCollection();
      string[] strArray = new string[items.Length];
      for (int index = 0; index < items.Length; ++index)
      {
        var id = items[index].Id;
        // Each id gets its own generated parameter name from AddUnique, kept in item order. For
        // example, three items give three names, which are later joined with commas into the IN
        // list.
        var parameterName = collection.AddUnique("id", InnovatorDataType.Id, (object) id);
        strArray[index] = parameterName;
      }
      // The comparison value for is_current comes from the parameter collection, which registers
      // it only if needed. The text it returns is spliced into the WHERE clause.
      var constantIfNeed = collection.AddConstantIfNeed(InnovatorDBCommandParameterCollection.ConstantParams.One);
      var sql = "SELECT id FROM " + innovatorDatabase.GetTableName(action.SourceItTableName) + " WHERE id in (" + String.Join(",", (string[]) strArray) + ") AND is_current=" + constantIfNeed;
      // Only the id column of the returned set is read and handed back as a string.
      return innovatorDatabase.ExecuteSelectCommand(sql, collection).GetValue<string>("id");
    }
  }
}

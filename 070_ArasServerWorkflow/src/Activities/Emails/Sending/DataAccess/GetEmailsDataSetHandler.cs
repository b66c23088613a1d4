/*
 * Loads the email definitions tied to one workflow activity for one event. It joins the
 * activity-to-email link table with the email message table, filtering by activity id and event
 * name. It returns the raw row set, with body, subject, sender, alternate identity, event and
 * target columns, for callers to read.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess;

  internal sealed class GetEmailsDataSetHandler : IActionHandler<GetEmailsDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;

    public GetEmailsDataSetHandler(IDatabase database)
    {
      this._database = database;
    }

    public IInnovatorDataSet Invoke(GetEmailsDataSet action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      var sql = $"SELECT body_plain, \r\n       body_html, \r\n       query_string, \r\n       from_user, \r\n       subject, \r\n       alternate_identity, \r\n       event, \r\n       TARGET \r\nFROM   {innovatorDatabase.GetTableName("ACTIVITY_EMAIL")} act, \r\n       {innovatorDatabase.GetTableName("EMAIL_MESSAGE")} email \r\nWHERE  act.source_id = @id \r\n       AND act.related_id = email.id \r\n       AND event = @name ";
      var collection = new InnovatorDBCommandParameterCollection();
      collection.Add("@id", InnovatorDataType.Id, action.ActivityId);
      // The event enum is turned into its string form so it can be compared with the text stored
      // in the event column.
      collection.Add("@name", InnovatorDataType.String, action.EventType.WorkflowEventToString());
      return innovatorDatabase.ExecuteSelectCommand(sql, collection);
    }
  }
}

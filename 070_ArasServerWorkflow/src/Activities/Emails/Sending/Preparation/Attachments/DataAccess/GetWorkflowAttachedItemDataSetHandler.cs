/*
 * Finds what a workflow process is attached to. Workflow relationship rows whose related_id equals
 * the process id yield each source item id. The join on source_type adds that item type's name and
 * instance_data for the caller.
 */
namespace Aras.Server.Workflow.Activities.Emails.Sending.Preparation.Attachments.DataAccess
{
  using Aras.Mediator;
  using Aras.Server.Core;
  using Aras.Server.Core.Abstractions.Internal;
  using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments.DataAccess;

  internal sealed class GetWorkflowAttachedItemDataSetHandler : 
    IActionHandler<GetWorkflowAttachedItemDataSet, IInnovatorDataSet>
  {
    private readonly IDatabase _database;

    public GetWorkflowAttachedItemDataSetHandler(IDatabase database)
    {
      _database = database;
    }

    public IInnovatorDataSet Invoke(GetWorkflowAttachedItemDataSet action)
    {
      var innovatorDatabase = this._database.InnDatabase;
      // The aliases id, ItemTypeName and InstanceData are the column names the returned set
      // exposes. Changing them changes what readers of the set must ask for.
      var selectCommand = $"SELECT WORK.source_id   AS id, \r\n       it.name          AS ItemTypeName, \r\n       it.instance_data AS InstanceData \r\nFROM   {innovatorDatabase.GetTableName("WORKFLOW")} WORK, \r\n       {innovatorDatabase.GetTableName("ITEMTYPE")} it \r\nWHERE  WORK.related_id = @id \r\n       AND WORK.source_type = it.id ";
      var collection = new InnovatorDBCommandParameterCollection();
      collection.Add("@id", InnovatorDataType.Id, action.WorkflowProcessId);
      return innovatorDatabase.ExecuteSelectCommand(selectCommand, collection);
    }
  }
}

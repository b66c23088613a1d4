/*
 * Reads the complete row of one Workflow Map by id, returning every column in its item type's
 * select-all list so the values can be copied onto a new workflow process.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation.DataAccess;

internal sealed class GetWorkflowMapForCopyDataSetHandler
  : IActionHandler<GetWorkflowMapForCopyDataSet, IInnovatorDataSet>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly IDatabase _database;
  private readonly ICacheProperties _cacheProperties;

  public GetWorkflowMapForCopyDataSetHandler(
    ICacheItemType cacheItemType,
    IDatabase database,
    ICacheProperties cacheProperties)
  {
    _cacheItemType = cacheItemType;
    _database = database;
    _cacheProperties = cacheProperties;
  }
  
  public IInnovatorDataSet Invoke(GetWorkflowMapForCopyDataSet action)
  {
    ItemTypeInfo workflowMapItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map");
    InnovatorDatabase connection = _database.InnDatabase;

    // The column list comes from the Workflow Map item type, while the table name is resolved from
    // the literal WORKFLOW_MAP. The id is bound as the @id parameter instead of being concatenated
    // into the text.
    string cmdText = " SELECT " + workflowMapItemType.GetPropertyNamesForSelectAll(_cacheProperties) + " FROM " + connection.GetTableName("WORKFLOW_MAP") + " WHERE [id] = @id";

    var @params = new InnovatorDBCommandParameterCollection();
    @params.Add("@id", InnovatorDataType.String, action.WorkflowMapId);
    
    IInnovatorDataSet rs_wf_map = connection.ExecuteSelectCommand(cmdText, @params);

    return rs_wf_map;
  }
}

/*
 * Loads the activity templates of one workflow map, each with the sort order it has in that map.
 * The query joins the Activity Template table with the Workflow Map Activity rows whose SOURCE_ID
 * is the map id, matching RELATED_ID to the template ID. The map id is passed as the @id
 * parameter.
 */
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation.DataAccess;

internal sealed class GetActivityTemplateDataSetHandler
  : IActionHandler<GetActivityTemplateDataSet, IInnovatorDataSet>
{
  private readonly ICacheProperties _cacheProperties;
  private readonly IDatabase _database;
  private readonly ICacheItemType _cacheItemType;

  public GetActivityTemplateDataSetHandler(
    ICacheProperties cacheProperties,
    IDatabase database,
    ICacheItemType cacheItemType)
  {
    _cacheProperties = cacheProperties;
    _database = database;
    _cacheItemType = cacheItemType;
  }
  
  public IInnovatorDataSet Invoke(GetActivityTemplateDataSet action)
  {
    InnovatorDatabase connection = _database.InnDatabase;
    ItemTypeInfo actTmplItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Activity Template");
    ItemTypeInfo wfmActivityItemType = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map Activity");
    string actTmplTableName = connection.GetTableName(actTmplItemType);

    // Placeholder 0 is the template's select-all column list, 1 is the template table name (used
    // in both FROM and the ON clause) and 2 is the relationship table. The leading
    // wma.[SORT_ORDER] column is the one later read as sort_order.
    string cmdText = string.Format(
      CultureInfo.InvariantCulture, 
      "SELECT wma.[SORT_ORDER],\r\n{0}\r\nFROM   {1}\r\nINNER JOIN (SELECT [RELATED_ID], \r\n[SORT_ORDER] \r\nFROM   {2}\r\nWHERE  [SOURCE_ID] = @id) AS wma \r\nON {1}.ID = wma.[RELATED_ID] ",
      actTmplItemType.GetPropertyNamesForSelectAll(_cacheProperties),
      actTmplTableName,
      connection.GetTableName(wfmActivityItemType));

    var wfmActivitySearchParams = new InnovatorDBCommandParameterCollection();
    wfmActivitySearchParams.Add("@id", InnovatorDataType.String, action.WorkflowMapId);

    IInnovatorDataSet rs_act_templ = connection
      .ExecuteSelectCommand(cmdText, wfmActivitySearchParams);

    return rs_act_templ;
  }
}

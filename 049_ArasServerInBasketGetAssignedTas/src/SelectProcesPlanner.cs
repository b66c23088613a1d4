/*
 * Finds the process planner records linked through manufacturing plans, operations,
 * characteristics, failure modes, causes and controls to a given FMEA action, and returns each
 * one's ID, keyed name, part and part family as a data set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record SelectProcesPlanner(string ActAssignId) : IAction<IInnovatorDataSet>;

/// <summary>
/// Built with the injected IDatabase, this handler runs one parameterised select whose table names
/// come from GetTableName.
/// </summary>
internal sealed class SelectProcesPlannerHandler(IDatabase db) : IActionHandler<SelectProcesPlanner, IInnovatorDataSet>
{
  public IInnovatorDataSet Invoke(SelectProcesPlanner action)
  {
    string actAssignId = action.ActAssignId;

    InnovatorDatabase innDatabase = db.InnDatabase;
    string tblProcessPlanner = innDatabase.GetTableName("Process_Planner");
    // The joins run from planner to MPP link, plan, operation link, operation, characteristic,
    // failure-mode link, cause link, control link, action link and the FMEA_Action row itself.
    // Unlike the DFMEA query, @id is matched to that action's ID, not to a link's RELATED_ID. The
    // last clause passes fmea_doc_original and the planner ID to the function that sqlNull()
    // names, and it keeps only the rows where the result equals that planner ID. Each matching
    // chain yields its own row.
    string query1 = $"SELECT {tblProcessPlanner}.[ID], {tblProcessPlanner}.[KEYED_NAME], {tblProcessPlanner}.[PART], {tblProcessPlanner}.[PART_FAMILY] FROM {tblProcessPlanner}, {innDatabase.GetTableName("Process_Planner_MPP")}, {innDatabase.GetTableName("MProcess_Planner")}, {innDatabase.GetTableName("MProcess_Planner_Operation")}, {innDatabase.GetTableName("Operation")}, {innDatabase.GetTableName("Operation_Characteristic")}, {innDatabase.GetTableName("Operation_Char_Failure_Mode")}, {innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause")}, {innDatabase.GetTableName("FMEA_Cause_FMEA_Control")}, {innDatabase.GetTableName("FMEA_Control_FMEA_Action")}, {innDatabase.GetTableName("FMEA_Action")} WHERE {innDatabase.GetTableName("Process_Planner")}.[ID]                     =" + innDatabase.GetTableName("Process_Planner_MPP") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("Process_Planner_MPP") + ".[RELATED_ID]         =" + innDatabase.GetTableName("MProcess_Planner") + ".[ID] AND " + innDatabase.GetTableName("MProcess_Planner") + ".[ID]                    =" + innDatabase.GetTableName("MProcess_Planner_Operation") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("MProcess_Planner_Operation") + ".[RELATED_ID]  =" + innDatabase.GetTableName("Operation") + ".[ID] AND " + innDatabase.GetTableName("Operation") + ".[ID]                           =" + innDatabase.GetTableName("Operation_Characteristic") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("Operation_Characteristic") + ".[ID]            =" + innDatabase.GetTableName("Operation_Char_Failure_Mode") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("Operation_Char_Failure_Mode") + ".[RELATED_ID] =" + innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause") + ".[RELATED_ID]=" + innDatabase.GetTableName("FMEA_Cause_FMEA_Control") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("FMEA_Cause_FMEA_Control") + ".[RELATED_ID]     =" + innDatabase.GetTableName("FMEA_Control_FMEA_Action") + ".[SOURCE_ID] AND " + innDatabase.GetTableName("FMEA_Control_FMEA_Action") + ".[RELATED_ID]    =" + innDatabase.GetTableName("FMEA_Action") + ".[ID] AND " + innDatabase.GetTableName("FMEA_Action") + ".[ID]                         =   @id AND " + innDatabase.sqlNull() + "(" + innDatabase.GetTableName("FMEA_Action") + ".[fmea_doc_original], " + tblProcessPlanner + ".[ID]) = " + tblProcessPlanner + ".[ID]";
    // The action ID travels as a string parameter, not as SQL text.
    var dbCommandParameterCollection = new InnovatorDBCommandParameterCollection()
    {
      {
        "@id",
        InnovatorDataType.String,
        actAssignId
      }
    };

    // The data set is returned as ExecuteSelectCommand produces it, with no further filtering.
    return innDatabase.ExecuteSelectCommand(query1, dbCommandParameterCollection);

  }
}

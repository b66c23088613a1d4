/*
 * Finds the DFMEA records whose chain of relationship rows leads down to a given action ID, and
 * returns each one's ID, keyed name, part and part family as a data set.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.InBasket.GetAssignedTasksInternal;

internal sealed record SelectDFMEA(string ActAssignId) : IAction<IInnovatorDataSet>;

/// <summary>
/// Built with the injected IDatabase, this handler composes the SQL from physical table names and
/// runs one parameterised select.
/// </summary>
internal sealed class SelectDFMEAHandler(IDatabase db) : IActionHandler<SelectDFMEA, IInnovatorDataSet>
{
  public IInnovatorDataSet Invoke(SelectDFMEA action)
  {
    string actAssignId = action.ActAssignId;

    InnovatorDatabase innDatabase = db.InnDatabase;
    string tblDFMEA = innDatabase.GetTableName("DFMEA");
    // The comma-listed tables act as inner joins. Each link's SOURCE_ID matches the previous
    // link's RELATED_ID, except that the characteristic link's own ID is the source of the
    // failure-mode link. The last link's RELATED_ID must equal @id. With no DISTINCT, a DFMEA
    // reached by two chains appears twice.
    string query1 = $"SELECT {tblDFMEA}.[ID], {tblDFMEA}.[KEYED_NAME], {tblDFMEA}.[PART], {tblDFMEA}.[PART_FAMILY] FROM {tblDFMEA}, {innDatabase.GetTableName("DFMEA_DFMEA_Item")}, {innDatabase.GetTableName("DFMEA_Item_DFMEA_Function")}, {innDatabase.GetTableName("DFMEA_Function_Characteristic")}, {innDatabase.GetTableName("Char_FMEA_Failure_Mode")}, {innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause")}, {innDatabase.GetTableName("FMEA_Cause_FMEA_Control")}, {innDatabase.GetTableName("FMEA_Control_FMEA_Action")}  WHERE {innDatabase.GetTableName("DFMEA")}.[ID]                               =   {innDatabase.GetTableName("DFMEA_DFMEA_Item")}.[SOURCE_ID] AND {innDatabase.GetTableName("DFMEA_DFMEA_Item")}.[RELATED_ID]            =   {innDatabase.GetTableName("DFMEA_Item_DFMEA_Function")}.[SOURCE_ID] AND {innDatabase.GetTableName("DFMEA_Item_DFMEA_Function")}.[RELATED_ID]   =   {innDatabase.GetTableName("DFMEA_Function_Characteristic")}.[SOURCE_ID] AND {innDatabase.GetTableName("DFMEA_Function_Characteristic")}.[ID]       =   {innDatabase.GetTableName("Char_FMEA_Failure_Mode")}.[SOURCE_ID] AND {innDatabase.GetTableName("Char_FMEA_Failure_Mode")}.[RELATED_ID]      =   {innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause")}.[SOURCE_ID] AND {innDatabase.GetTableName("FMEA_Failure_Mode_FMEA_Cause")}.[RELATED_ID]=   {innDatabase.GetTableName("FMEA_Cause_FMEA_Control")}.[SOURCE_ID] AND {innDatabase.GetTableName("FMEA_Cause_FMEA_Control")}.[RELATED_ID]     =   {innDatabase.GetTableName("FMEA_Control_FMEA_Action")}.[SOURCE_ID] AND {innDatabase.GetTableName("FMEA_Control_FMEA_Action")}.[RELATED_ID]    =   @id";
    // The action ID is bound as a string parameter and is never spliced into the SQL text.
    var dbCommandParameterCollection = new InnovatorDBCommandParameterCollection()
    {
      {
        "@id",
        InnovatorDataType.String,
        actAssignId
      }
    };

    return innDatabase.ExecuteSelectCommand(query1, dbCommandParameterCollection);

  }
}

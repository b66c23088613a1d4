namespace Aras.Server.Core.Application.IdentityList
{
    /// <summary>
    /// The names the identity list SQL is written with: the schema, the tables and the columns, as
    /// IdentityListInfoTable and IdentityListTable name them.
    /// </summary>
    internal static class Constants
    {
        internal const string ApplicationSchema = IdentityListInfoTable.Schema;
        internal const string IdentityListInfoTableRaw = IdentityListInfoTable.Name;
        internal const string IdentityListTableRaw = IdentityListTable.Name;
        internal const string IdentityListIdCol = IdentityListInfoTable.Columns.IdentityListId;
        internal const string LastActivityTimeCol = IdentityListInfoTable.Columns.LastActivityTime;
        internal const string IdentityListCol = IdentityListInfoTable.Columns.IdentityList;
    }
}

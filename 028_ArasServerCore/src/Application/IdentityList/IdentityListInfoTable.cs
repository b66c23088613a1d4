/*
 * Names the IDENTITY_LIST_INFO table in the application schema and its three columns, so that SQL
 * text can refer to them through constants.
 */
namespace Aras.Server.Core.Application.IdentityList
{
    internal static class IdentityListInfoTable
    {
        internal const string Name = "IDENTITY_LIST_INFO";
        internal const string Schema = "application";

        internal class Columns
        {
            internal const string IdentityListId = "IDENTITY_LIST_ID";
            internal const string LastActivityTime = "LAST_ACTIVITY_TIME";
            internal const string IdentityList = "IDENTITY_LIST";
        }
    }
}

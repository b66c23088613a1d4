/*
 * Names the IDENTITY_LIST table in the application schema and its two columns, which pair a list
 * id with an identity id.
 */
namespace Aras.Server.Core.Application.IdentityList
{
    internal static class IdentityListTable
    {
        internal const string Name = "IDENTITY_LIST";
        internal const string Schema = "application";

        internal class Columns
        {
            internal const string IdentityListId = "IDENTITY_LIST_ID";
            internal const string IdentityId = "IDENTITY_ID";
        }
    }
}

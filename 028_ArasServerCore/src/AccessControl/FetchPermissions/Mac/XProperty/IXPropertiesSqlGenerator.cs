/*
 * Produces the SQL query for xProperties by item id from a context.
 */
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty
{
    internal interface IXPropertiesSqlGenerator
    {
        SqlQuery GetSqlQuery(XPropertiesByItemIdQueryContext args);
    }
}

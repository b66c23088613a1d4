/*
 * Builds a SQL query for a list of ids, limited to the page set by its begin and end numbers.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
    internal interface IItemTypeItemIdByFileIdSqlBuilder
    {
        SqlQuery GetQuery(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber);
    }
}

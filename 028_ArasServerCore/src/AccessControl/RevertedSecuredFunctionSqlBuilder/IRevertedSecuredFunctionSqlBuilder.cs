/*
 * Builds a paged SQL query for an item type over a list of ids. The begin and end numbers passed
 * on each call set the page.
 */
using System.Collections.Generic;
using System.Data.Common;
using Aras.Server.Core.AccessControl.FetchPermissions;

namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder
{
    internal interface IRevertedSecuredFunctionSqlBuilder
    {
        SqlQuery GetQuery(
            ItemTypeInfo typeInfo,
            IEnumerable<string> idList,
            int pageBeginNumber,
            int pageEndNumber);
    }
}

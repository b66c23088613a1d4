using System.Collections.Generic;

namespace Aras.Server.Core
{
    /// <summary>
    /// The query data of no real select: it gathers the joins and parameters a property's SQL
    /// builder adds, for callers that write the SQL around them themselves.
    /// </summary>
    internal class DumbQueryDataInfo : Core.QueryDataInfo
    {
        public DumbQueryDataInfo(ItemTypeInfo itemType) : base(itemType, new List<SelectedColumnInfo>())
        {
        }
    }
}

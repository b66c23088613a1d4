/*
 * Named dictionary type mapping string keys to table cells for one sub-row.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    public class SubRowDictionary : Dictionary<string, TableItemModel>
    {
    }
}

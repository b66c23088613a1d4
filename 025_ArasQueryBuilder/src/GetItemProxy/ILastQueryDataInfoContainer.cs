/*
 * Lets callers read the query data info an implementer last kept.
 */
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
    interface ILastQueryDataInfoContainer
    {
        QueryDataInfo LastQueryDataInfo { get; }
    }
}

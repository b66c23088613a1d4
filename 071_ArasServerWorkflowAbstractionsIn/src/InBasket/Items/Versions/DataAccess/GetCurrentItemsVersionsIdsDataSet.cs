using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Items.Versions.DataAccess;

/// <summary>
/// Request <see cref="IInnovatorDataSet"/> containing committed item versions ids based on provided item type and ids
/// </summary>
/// <param name="ItemType"><see cref="ItemTypeInfo"/> of committed items</param>
/// <param name="Ids"><see cref="List{T}"/> of committed item ids to get versions for</param>
public sealed record GetCurrentItemsVersionsIdsDataSet(ItemTypeInfo ItemType, List<string> Ids)
    : IAction<IInnovatorDataSet>;

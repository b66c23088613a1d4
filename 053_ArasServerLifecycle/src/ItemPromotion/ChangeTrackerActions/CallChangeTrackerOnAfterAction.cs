/*
 * Immutable action record with no declared result; Comments is nullable and may be null.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.ChangeTrackerActions
{
    /// <summary>
    /// ActionState has the type that the before-action declares as its result.
    /// </summary>
    internal sealed record CallChangeTrackerOnAfterAction(
        ItemTypeInfo ItemTypeInfo,
        string[] IdList,
        string? Comments,
        IActionState ActionState) : IAction;
}

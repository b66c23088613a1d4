/*
 * Immutable action record whose declared result is an IActionState, the type the after-action
 * later carries.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.ItemPromotion.ChangeTrackerActions
{
    internal sealed record CallChangeTrackerOnBeforeAction(
        ItemTypeInfo ItemTypeInfo,
        string[] IdList) : IAction<IActionState>;
}

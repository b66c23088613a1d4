/*
 * Result-less mediator action pairing an item type and an id list with one lifecycle state.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators;

public sealed record ValidateDates(
    ItemTypeInfo ItemTypeDef,
    IList<string> Idlist,
    LifeCycleStateInfo LifeCycleState) : IAction;

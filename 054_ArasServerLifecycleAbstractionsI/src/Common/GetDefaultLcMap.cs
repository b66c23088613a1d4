/*
 * Mediator request taking item type info and a classification, answered with a LifeCycleMapInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Common;

public sealed record GetDefaultLcMap(
    ItemTypeInfo itemTypeInfoModel,
    string classification) : IAction<LifeCycleMapInfo>;

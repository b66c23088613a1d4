/*
 * Mediator action whose result is an IInnovatorDataSet, requested for one item type and a list of
 * item ids.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.Versioning.Validators.DataAccess;

public sealed record QueryReleaseAndEffectiveDatesFromDb(
    ItemTypeInfo ItemTypeDef,
    IList<string> IdList) : IAction<IInnovatorDataSet>;

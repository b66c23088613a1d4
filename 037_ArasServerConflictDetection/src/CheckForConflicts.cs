/*
 * Bundles a configuration item with service conflict-detection rules into a mediator action typed
 * to yield a list of conflict detection results.
 */
#nullable enable

using System.Collections.Generic;
using Aras.IOM;
using Aras.IOME.ConflictDetection;
using Aras.Mediator;

namespace Aras.Server.ConflictDetection;

internal sealed record CheckForConflicts
(
    Item Configuration,
    IList<ServiceConflictDetectionRule> Rules
) : IAction<IList<IOME.ConflictDetection.ConflictDetectionResult>>;

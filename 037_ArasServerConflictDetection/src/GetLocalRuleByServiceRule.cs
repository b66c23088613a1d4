/*
 * Wraps a sequence of service conflict-detection rules in a mediator action typed to yield a list
 * of IConflictDetectionRule instances.
 */
#nullable enable

using System.Collections.Generic;
using Aras.IOME.ConflictDetection;
using Aras.Mediator;

namespace Aras.Server.ConflictDetection;

internal sealed record GetLocalRuleByServiceRule
(
    IEnumerable<ServiceConflictDetectionRule> Rules
) : IAction<IList<IOME.ConflictDetection.IConflictDetectionRule>> {}

/*
 * Handles a CheckForConflicts action in two steps. First it sends a nested
 * GetLocalRuleByServiceRule action through the action processor to turn the action's service rules
 * into local rule objects. Then a ConflictDetector on the server connection checks the
 * configuration item against those rules.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.IOM;
using Aras.IOME.ConflictDetection;

namespace Aras.Server.ConflictDetection;

internal sealed class CheckForConflictsHandler : IActionHandler<CheckForConflicts, IList<ConflictDetectionResult>>
{
    private readonly IServerConnection _iomConnection;
    private readonly IActionProcessor _actionProcessor;

    public CheckForConflictsHandler(IServerConnection iomConnection, IActionProcessor actionProcessor)
    {
        _iomConnection = iomConnection;
        _actionProcessor = actionProcessor;
    }

    public IList<ConflictDetectionResult> Invoke(CheckForConflicts action)
    {
        Item configuration = action.Configuration;
        IList<ServiceConflictDetectionRule> rules = action.Rules;
        // A new detector is built on every call, so no detector state carries over between
        // actions.
        ConflictDetector conflictDetector = new(_iomConnection);
        IList<IConflictDetectionRule> localRules = _actionProcessor.Process(new GetLocalRuleByServiceRule(rules));

        return conflictDetector.CheckForConflicts(configuration, localRules);
    }
}

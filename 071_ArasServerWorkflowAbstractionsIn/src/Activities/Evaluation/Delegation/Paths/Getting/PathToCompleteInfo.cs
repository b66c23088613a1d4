/*
 * Read-only holder for one path record; IsDefault, IsOverride and TargetActivity stay raw strings,
 * so callers must parse or compare them themselves.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Paths.Getting;

public sealed class PathToCompleteInfo(
    string id,
    string isDefault,
    string targetActivity,
    string isOverride,
    string pathToComplete)
{
    public string Id { get; } = id;
    public string IsDefault { get; } = isDefault;
    public string TargetActivity { get; } = targetActivity;
    public string IsOverride { get; } = isOverride;
    public string PathToComplete { get; } = pathToComplete;
}

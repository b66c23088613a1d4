using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;

/// <summary>
/// Represents a method that marks paths as completed.
/// </summary>
public sealed class CompletePaths : IAction
{
    /// <summary>
    /// Keeps the caller's array without copying, so later edits to it show here.
    /// </summary>
    public CompletePaths(string[] pathIds) => PathIds = pathIds;

    /// <summary>
    /// Path identifiers.
    /// </summary>
    public string[] PathIds { get; }
}

/*
 * Groups a task's id, completion value and comments as strings.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record TaskArg(string Id, string Completed, string Comments);

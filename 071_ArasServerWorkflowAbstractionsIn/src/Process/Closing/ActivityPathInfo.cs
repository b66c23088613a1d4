/*
 * Positional record holding an Id and a Name string, compared by value rather than by reference.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Closing;

public sealed record ActivityPathInfo(string Id, string Name);

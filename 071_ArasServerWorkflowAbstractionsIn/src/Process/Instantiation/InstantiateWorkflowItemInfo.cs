/*
 * Immutable record that groups an item type id, a keyed name and a team id.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

public sealed record InstantiateWorkflowItemInfo(string ItemTypeId, string KeyedName, string TeamId);

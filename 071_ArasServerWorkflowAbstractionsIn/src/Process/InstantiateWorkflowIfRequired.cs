using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Workflow.Abstractions.Internal.Process;

/// <summary>Starts the item type's default workflow for a new item, when the item type has one.</summary>
public sealed record InstantiateWorkflowIfRequired(ItemTypeInfo ItemTypeInfo, string ItemId) : IAction;

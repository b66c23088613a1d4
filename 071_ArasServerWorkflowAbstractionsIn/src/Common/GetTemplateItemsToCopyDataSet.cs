/*
 * Mediator request taking a template relationship item type and an array of ids; its handler
 * returns an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Common;

public sealed record GetTemplateItemsToCopyDataSet(
    ItemTypeInfo TemplateRelationship,
    string[] Ids) : IAction<IInnovatorDataSet>;

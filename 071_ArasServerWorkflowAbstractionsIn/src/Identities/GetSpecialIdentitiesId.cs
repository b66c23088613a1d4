/*
 * Mediator request taking a type id and an id, answered with SpecialIdentities.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Identities;

public sealed record GetSpecialIdentitiesId(string TypeId, string Id) : IAction<SpecialIdentities>;

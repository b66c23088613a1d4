/*
 * Mediator request carrying a source id; its handler answers with a string.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Identities;

public sealed record GetAliasRelatedId(string SourceId) : IAction<string>;

/*
 * Request that takes one identity id and yields a sequence of string ids rather than a data set.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation.Identities;

public sealed record GetIdentityMembersIds(string IdentityId) : IAction<IEnumerable<string>>;

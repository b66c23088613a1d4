/*
 * Declares three mediator actions: one takes a request string and yields XML item nodes, and two
 * take a user id and yield either a list of identity strings or a single string.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

#pragma warning disable CA1050

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser;

internal sealed record GetItemNodesByRequest(string Request) : IAction<IEnumerable<XmlNode>>;

internal sealed record GetUserIdentities(string UserId) : IAction<List<string>>;

internal sealed record GetUserIsAliasIdentityId(string UserId) : IAction<string>;

#pragma warning restore CA1050

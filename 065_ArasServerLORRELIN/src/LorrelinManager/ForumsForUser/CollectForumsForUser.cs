/*
 * Message record sent through the mediator: it carries a user id, and its handler returns an
 * XmlDocument.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser;

internal sealed record CollectForumsForUser(string UserId) : IAction<XmlDocument>;

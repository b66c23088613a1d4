/*
 * Immutable record implementing the non-generic IAction that bundles a message XmlElement, an
 * array of TargetUser and an Innovator instance.
 */
using System.Xml;
using Aras.IOM;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record CreateEmailDigestNotificationEntries(XmlElement MessageNd, TargetUser[] TargetUsers,
        Innovator Innovator) : IAction;

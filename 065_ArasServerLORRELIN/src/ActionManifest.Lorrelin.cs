/*
 * Declares immutable record types that implement the IAction interfaces from Aras.Mediator, each
 * holding the values for one action.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.LORRELIN;

/// <summary>
/// The generic argument declares Item as this action's result type.
/// </summary>
internal sealed record FindFromUser(string UserId) : IAction<Item>;
/// <summary>
/// Without a generic argument, this action declares no result type.
/// </summary>
internal sealed record PopulateUsers(IList<TargetUser> TargetUsers) : IAction;
internal sealed record SendEmailNotification(
    NotificationType NotificationType,
    TargetUser[] TargetUsers,
    IEnumerable<XmlNode> Messages,
    string FromUserId,
    string PhysicalApplicationPath,
    IEnumerable<string> ItemTypeIds
) : IAction;

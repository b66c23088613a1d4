using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

/// <summary>
/// Checks if corporate timezone exists in server variables
/// </summary>
internal sealed record CorporateTimeExist : IAction<bool>;

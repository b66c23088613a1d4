/*
 * Request carrying a sender user string, answered with a single string.
 */
namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

using Aras.Mediator;

internal sealed record GetLoginUser(string fromUser) : IAction<string>;

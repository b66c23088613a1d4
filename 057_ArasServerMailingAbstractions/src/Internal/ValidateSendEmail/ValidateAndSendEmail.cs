/*
 * Immutable mediator action carrying item and email XML elements, an identity name, and the XML
 * document that takes the response.
 */
using Aras.Mediator;
using Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail;
using Aras.Server.Core.Abstractions.Internal;
using System.Net.Mail;
using System.Xml;

namespace Aras.Server.Mailing.Abstractions.Internal.ValidateSendEmail;

public sealed record ValidateAndSendEmail(XmlElement Item, XmlElement Email, string IdentityName, XmlDocument ResponseDom) : IAction;

/*
 * Immutable mediator action, bound by its attribute to the EmailItem action, carrying input and
 * output XML documents.
 */
using System.Net.Mail;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Mailing.Abstractions.Internal;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Mailing.Abstractions.ApplyItem;

[ItemAction("EmailItem")]
public sealed record SendEmail(XmlDocument InDom, XmlDocument OutDom) : IAction;

/*
 * Mediator action naming a recipient identity, a sender, a subject, and plain and HTML bodies; the
 * hashtable defaults to null.
 */
using Aras.Mediator;
using System.Collections;
using System.Net.Mail;

namespace Aras.Server.Mailing.Abstractions.Internal.SendEmailIdentity;

public sealed record SendEmailToIdentity(string ToIdentity, string Subject, string PlainBody, string HtmlBody, string FromUser, Hashtable Dict = null) : IAction;

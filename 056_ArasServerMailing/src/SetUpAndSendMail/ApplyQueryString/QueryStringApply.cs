/*
 * Mediator request that carries an XML item, a query string and the mail's texts, and answers with
 * the updated HTML body, plain body and subject.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Mailing.SetUpAndSendMail.ApplyQueryString;

internal sealed record QueryStringApply(System.Xml.XmlElement item, string queryString, string htmlBody, string plainBody, string subject)
    : IAction<(string updatedHtmlBody, string updatedPlainBody, string updatedSubject)>;

/*
 * Sends mail to every user reached from an identity name, recursing through group membership.
 * Sender details and the identity come from GetUserMailDetails. An alias identity is mailed
 * directly to its User through SMTP setup. Any other identity is expanded through
 * GetGroupIdentityUserDetails, and each member is sent back through this same action. A shared
 * Hashtable of visited names goes with every recursive call, so each name is handled once and
 * cycles between groups end.
 */
using System.Collections;
using System.Net.Mail;
using System.Text;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Mailing.Abstractions.Internal.SendEmailIdentity;
using Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail;
using Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

namespace Aras.Server.Mailing.SetUpAndSendMail.SendEmailIdentity;

internal sealed class SendEmailToIdentityHandler(IActionProcessor actionProcessor)
    : IActionHandler<Abstractions.Internal.SendEmailIdentity.SendEmailToIdentity>
{
  private readonly IActionProcessor _actionProcessor = actionProcessor;

  public void Invoke(Abstractions.Internal.SendEmailIdentity.SendEmailToIdentity action)
  {
    string to_identity = action.ToIdentity;

    string strSubject = action.Subject;

    string strBodyPlain = action.PlainBody;

    string strBodyHtml = action.HtmlBody;

    string fromUser = action.FromUser;

    // A null dict starts a new visited set at the top-level call; recursive calls pass the same
    // instance on.
    Hashtable dict = action.Dict ?? new Hashtable();

    if (dict.Contains(to_identity))
    {
      return;
    }

    // The name is marked before any lookup, so an identity that fails is not tried again in the
    // same run.
    dict.Add(to_identity, to_identity);

    (XmlDocument tmpDom1, XmlDocument tmpDom2, string fromAddress, string fromUserName) =
        _actionProcessor.Process(new GetUserMailDetails(fromUser, to_identity));

    // A missing sender address or name ends the call without sending mail.
    if (fromAddress == null || fromUserName == null)
    {
      return;
    }

    if (tmpDom2.HasAnyFault())
    {
      return;
    }

    var xmlElement = (XmlElement)tmpDom2.SelectSingleNode(
        "/*[local-name()='Envelope' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/*[local-name()='Body' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/Result/Item[@type='Identity']");

    // An is_alias value of exactly "1" sends to a single user; any other value treats the identity
    // as a group.
    if (string.Equals(xmlElement.GetNodeElement("is_alias"), "1", StringComparison.Ordinal))
    {
      (string emailToValue, string emailToName) =
          _actionProcessor.Process(new GetAliasIdentityUserDetails(tmpDom1, tmpDom2, xmlElement));

      // Despite its name, this holds the sender address.
      var toEmailAddress = new MailAddress(fromAddress, fromUserName, Encoding.UTF8);

      var toEmail = new MailAddress(emailToValue, emailToName, Encoding.UTF8);

      // The using declaration disposes the message after SMTP setup returns.
      using var msg = new MailMessage(toEmailAddress, toEmail);

      msg.Subject = strSubject;

      // If only HTML is given, it is the body. If both are given, HTML is the body and plain text
      // is an alternate view. If only plain is given, it is the body. If neither is given, the
      // body is empty plain text.
      if (string.IsNullOrEmpty(strBodyPlain))
      {
        if (!string.IsNullOrEmpty(strBodyHtml))
        {
          msg.IsBodyHtml = true;
          msg.Body = strBodyHtml;
        }
        else
        {
          msg.IsBodyHtml = false;
          msg.Body = string.Empty;
        }
      }
      else if (!string.IsNullOrEmpty(strBodyHtml))
      {
        msg.IsBodyHtml = true;
        msg.Body = strBodyHtml;

        AlternateView plainView = AlternateView.CreateAlternateViewFromString(strBodyPlain);

        msg.AlternateViews.Add(plainView);
      }
      else
      {
        msg.IsBodyHtml = false;
        msg.Body = strBodyPlain;
      }

      msg.BodyEncoding = Encoding.UTF8;

      _actionProcessor.Process(new SetupSmtpToSendMail(msg, false));
    }
    else
    {
      // Both scratch documents are reused, so their alias-lookup contents are overwritten here.
      xmlElement = _actionProcessor.Process(new GetGroupIdentityUserDetails(tmpDom1, tmpDom2, to_identity));

      if (xmlElement == null)
      {
        return;
      }

      foreach (XmlElement item in xmlElement.SelectNodes("Relationships/Item[@type='Member']/related_id/Item[@type='Identity']"))
      {
        xmlElement = item;

        // Each member's name starts a recursive send with the same subject, bodies, sender and
        // visited set. For example, group A with members B and C mails B and C, and a later
        // reference back to A is skipped.
        to_identity = xmlElement.GetNodeElement("name");

        _actionProcessor.Process(
            new Abstractions.Internal.SendEmailIdentity.SendEmailToIdentity(
                to_identity,
                strSubject,
                strBodyPlain,
                strBodyHtml,
                fromUser,
                dict));
      }
    }
  }
}

/*
 * Declares a contract that takes a prepared MailMessage and sends it.
 */
using System.Net.Mail;

namespace Aras.Server.Mailing.Abstractions
{
    internal interface IEmailSender
    {
        void SetupAndSend(MailMessage msg, bool ignoreServiceException);
    }
}

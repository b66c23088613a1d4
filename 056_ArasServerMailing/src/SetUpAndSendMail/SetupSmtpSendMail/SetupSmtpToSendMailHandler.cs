/*
 * Handles the action that sends one MailMessage, using the email_debug_option server parameter to
 * choose whether to drop it, save it to a file through another action, or send it. Before
 * branching, it logs the sender, recipients and subject at debug level. A real send validates the
 * framework license and then hands the message to the injected IEmailSender. Any failure there
 * rolls back transactions and is rethrown as a general server fault.
 */
using System;
using System.Net.Mail;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Mailing.Abstractions;
using Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail;
using Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SaveToFile;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail;

internal sealed class SetupSmtpToSendMailHandler(
    IServerEnvironment serverEnvironment,
    IFrameworkLicense frameworkLicense,
    ITransactionManager transactionManager,
    ILogger<SetupSmtpToSendMail> logger,
    IEmailSender emailSender,
    Mediator.IActionProcessor actionProcessor) : Mediator.IActionHandler<SetupSmtpToSendMail>
{
    private readonly IServerEnvironment _serverEnvironment = serverEnvironment;
    private readonly IFrameworkLicense _frameworkLicense = frameworkLicense;
    private readonly ITransactionManager _transactionManger = transactionManager;
    private readonly ILogger<SetupSmtpToSendMail> _logger = logger;
    private readonly IEmailSender _emailSender = emailSender;
    private readonly Mediator.IActionProcessor _actionProcessor = actionProcessor;

    public void Invoke(SetupSmtpToSendMail action)
    {
        var msg = action.Msg;
        var ignoreSmtpException = action.IgnoreSmtpException;

        if (msg is null)
        {
            throw new ArgumentNullException(nameof(msg));
        }

        // Defaults to "send" when the parameter is absent. The comparisons below are ordinal and
        // case-sensitive, so any value other than "skip", "supress" or "file", including "send",
        // goes on to a real send.
        string debugOption = _serverEnvironment.ServerConfig.GetOperatingParameter("email_debug_option", "send")?.ToString();

        // log email info
        string fromAddr = msg.From.DisplayName + " <" + msg.From.Address + ">";
        string toAddr = string.Empty;
        foreach (var address in msg.To)
        {
            // Each recipient ends with "; ", so two recipients give "A <a@x>; B <b@y>; ".
            toAddr += address.DisplayName + " <" + address.Address + ">; ";
        }

        _logger.LogDebug("email({Param}) FROM={From} TO={To} SUBJECT ={Subject}",
            VeracodeHelper.SanitizeString(debugOption),
            VeracodeHelper.SanitizeString(fromAddr),
            VeracodeHelper.SanitizeString(toAddr),
            VeracodeHelper.SanitizeString(msg.Subject));

        if (string.Equals(debugOption, "skip", StringComparison.Ordinal))
        {
            return;
        }

        if (string.Equals(debugOption, "supress", StringComparison.Ordinal) ||
            string.Equals(debugOption, "file", StringComparison.Ordinal))
        {
            _actionProcessor.Process(new SendMailSaveToFile(msg));
            return;
        }

        try
        {
            _frameworkLicense.Validate();

            _emailSender.SetupAndSend(msg, ignoreSmtpException);
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps to the innermost cause, so the fault text reports that
            // cause rather than a wrapper such as an AggregateException from a blocked task.
            ex = ex.GetBaseException();
            _transactionManger.RollbackTransactions();
            throw new InnovatorServerException(FaultCodes.Aras_GeneralServerFault, "Failed to send an email: " + ex.Message);
        }
    }
}

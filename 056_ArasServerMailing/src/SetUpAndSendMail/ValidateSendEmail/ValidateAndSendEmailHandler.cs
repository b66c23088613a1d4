/*
 * Handles a request to email an identity. It reads the subject, plain and HTML bodies, sender and
 * query string from the email node, then resolves the sender to a login user. It applies the query
 * string to the item to fill in the bodies and subject, maps the identity name to a system
 * identity and sends through SendEmailToIdentity. If either of the first two steps fails, an error
 * is written to the response DOM and nothing is sent. On success the response carries "Ok." tied
 * to the request's SOAPACTION header.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Core.SoapActions;
using Aras.Server.Mailing.Abstractions.Internal.SendEmailIdentity;
using Aras.Server.Mailing.Abstractions.Internal.ValidateSendEmail;
using Aras.Server.Mailing.SetUpAndSendMail.ApplyQueryString;
using Aras.Server.Mailing.SetUpAndSendMail.DataAccess;
using Aras.Mediator;

namespace Aras.Server.Mailing.SetUpAndSendMail.ValidateSendEmail;

internal sealed class ValidateAndSendEmailHandler : IActionHandler<ValidateAndSendEmail>
{
    private readonly IInnovatorContext _contextII;
    private readonly ISoapActionNameTransformer _soapActionNameTransformer;
    private readonly IErrorLookup _errorLookup;
    private readonly ITransformation _transformation;
    private readonly IIdentityModule _identityModule;
    private readonly IApplyAml _applyAml;
    private readonly ITransactionManager _transactionManger;
    private readonly IActionProcessor _actionProcessor;

    public ValidateAndSendEmailHandler(
        IInnovatorContext contextII,
        IErrorLookup errorLookup,
        ITransformation transformation,
        IIdentityModule identityModule,
        IApplyAml applyAml,
        ITransactionManager transactionManager,
        ISoapActionNameTransformer soapActionNameTransformer,
        IActionProcessor actionProcessor)
    {
        _contextII = contextII;
        _transactionManger = transactionManager;
        _errorLookup = errorLookup;
        _transformation = transformation;
        _identityModule = identityModule;
        _applyAml = applyAml;
        _soapActionNameTransformer = soapActionNameTransformer;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(ValidateAndSendEmail action)
    {
        var item = action.Item;
        var email = action.Email;
        string identityName = action.IdentityName;
        var responseDom = action.ResponseDom;

        var subject = email.GetNodeElement("subject");
        var bodyPlain = email.GetNodeElement("body_plain");
        var bodyHtml = email.GetNodeElement("body_html");
        var fromUser = email.GetNodeElement("from_user");
        var queryString = email.GetNodeElement("query_string");

        try
        {
            // fromUser is replaced by the resolved login user, so later steps see that result
            // rather than the raw from_user value.
            fromUser = _actionProcessor.Process(new GetLoginUser(fromUser));
        }
        catch (InnovatorServerException e)
        {
            responseDom.SetErrorMessage(FaultCodes.Aras_GeneralServerFault, e.Message);
            return;
        }

        // The subject and both bodies are replaced together by the query string result for this
        // item; on error nothing is sent.
        try
        {
            (bodyHtml, bodyPlain, subject) = _actionProcessor.Process(new QueryStringApply(item, queryString, bodyHtml, bodyPlain, subject));
        }
        catch (InnovatorServerException e)
        {
            responseDom.SetErrorMessage(FaultCodes.Aras_GeneralServerFault, e.Message);
            return;
        }

        // Exceptions from here on are not caught, so they propagate to the caller instead of
        // becoming a response error.
        identityName = _identityModule.GetSystemIdentity(identityName, item);
        _actionProcessor.Process(new SendEmailToIdentity(identityName, subject, bodyPlain, bodyHtml, fromUser, null));

        responseDom.MakeResponseMessage("Ok.", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);
    }
}

/*
 * Exposes file download token operations as POST actions under a SOAP-style route. Each action
 * unpacks its posted model and forwards the parameters, plus the token where the model has one, to
 * the broker web service. Any returned value is wrapped in an AuthenticationBrokerResponseModel.
 * The controller holds nothing but the injected service, so as far as this code goes the actions
 * are independent and may be called in any order.
 */
using Aras.Server.Filters;
using Aras.Server.Models.AuthenticationBroker;
using Aras.Server.WebServices;
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Controllers;

[ApiController]
[WebMethodCompatibleExceptionFilter]
[Route("/AuthenticationBroker.asmx")]
internal class AuthenticationBrokerController : ControllerBase
{
    private readonly IAuthenticationBrokerWebService _authenticationBrokerWebServiceHelper;

    public AuthenticationBrokerController(IAuthenticationBrokerWebService authenticationBrokerWebServiceHelper)
    {
        _authenticationBrokerWebServiceHelper = authenticationBrokerWebServiceHelper;
    }

    [HttpPost]
    [Route("GetFileDownloadToken")]
    public AuthenticationBrokerResponseModel GetFileDownloadToken(GetFileDownloadTokenModel model)
    {
        return new AuthenticationBrokerResponseModel(_authenticationBrokerWebServiceHelper.GetFileDownloadToken(model.Parameters));
    }

    [HttpPost]
    [Route("ValidateFileDownloadToken")]
    public void ValidateFileDownloadToken(ValidateFileDownloadTokenModel model)
    {
        // This action returns no body, and the controller adds no check of its own to the service
        // call.
        _authenticationBrokerWebServiceHelper.ValidateFileDownloadToken(model.Token, model.Parameters);
    }

    [HttpPost]
    [Route("ValidateFileDownloadTokenAndPromote")]
    public AuthenticationBrokerResponseModel ValidateFileDownloadTokenAndPromote(ValidateFileDownloadTokenModel model)
    {
        // Takes the same model as ValidateFileDownloadToken but returns the service's result for
        // the promoted token.
        return new AuthenticationBrokerResponseModel(_authenticationBrokerWebServiceHelper.ValidateFileDownloadTokenAndPromote(model.Token, model.Parameters));
    }

    [HttpPost]
    [Route("ValidateFileDownloadTokenAndPromoteAccessToken")]
    public AuthenticationBrokerResponseModel ValidateFileDownloadTokenAndPromoteAccessToken(ValidateFileDownloadTokenModel model)
    {
        // Same input as the action above; only the service method and so the kind of promoted
        // value differ.
        return new AuthenticationBrokerResponseModel(_authenticationBrokerWebServiceHelper.ValidateFileDownloadTokenAndPromoteAccessToken(model.Token, model.Parameters));
    }

    [HttpPost]
    [Route("GetFilesDownloadTokens")]
    public AuthenticationBrokerResponseModel GetFilesDownloadTokens(GetFilesDownloadTokensModel model)
    {
        // Multi-file variant of GetFileDownloadToken, with its own model type, wrapped the same
        // way.
        return new AuthenticationBrokerResponseModel(_authenticationBrokerWebServiceHelper.GetFilesDownloadTokens(model.Parameters));
    }
}

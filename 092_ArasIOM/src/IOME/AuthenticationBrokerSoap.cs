namespace Aras.IOME
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Threading.Tasks;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "Aras.IOME.AuthenticationBrokerSoap")]
    internal interface AuthenticationBrokerSoap
    {
        [OperationContractAttribute(Action = "http://tempuri.org/GetFileDownloadToken", ReplyAction = "*")]
        GetFileDownloadTokenResponse GetFileDownloadToken(GetFileDownloadTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/GetFileDownloadToken", ReplyAction = "*")]
        Task<GetFileDownloadTokenResponse> GetFileDownloadTokenAsync(GetFileDownloadTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadToken", ReplyAction = "*")]
        ValidateFileDownloadTokenResponse ValidateFileDownloadToken(ValidateFileDownloadTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadToken", ReplyAction = "*")]
        Task<ValidateFileDownloadTokenResponse> ValidateFileDownloadTokenAsync(ValidateFileDownloadTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadTokenAndPromote", ReplyAction = "*")]
        ValidateFileDownloadTokenAndPromoteResponse ValidateFileDownloadTokenAndPromote(ValidateFileDownloadTokenAndPromoteRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadTokenAndPromote", ReplyAction = "*")]
        Task<ValidateFileDownloadTokenAndPromoteResponse> ValidateFileDownloadTokenAndPromoteAsync(ValidateFileDownloadTokenAndPromoteRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadTokenAndPromoteAccessToken", ReplyAction = "*")]
        ValidateFileDownloadTokenAndPromoteAccessTokenResponse ValidateFileDownloadTokenAndPromoteAccessToken(ValidateFileDownloadTokenAndPromoteAccessTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/ValidateFileDownloadTokenAndPromoteAccessToken", ReplyAction = "*")]
        Task<ValidateFileDownloadTokenAndPromoteAccessTokenResponse> ValidateFileDownloadTokenAndPromoteAccessTokenAsync(ValidateFileDownloadTokenAndPromoteAccessTokenRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/GetFilesDownloadTokens", ReplyAction = "*")]
        GetFilesDownloadTokensResponse GetFilesDownloadTokens(GetFilesDownloadTokensRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/GetFilesDownloadTokens", ReplyAction = "*")]
        Task<GetFilesDownloadTokensResponse> GetFilesDownloadTokensAsync(GetFilesDownloadTokensRequest request);
    }
}

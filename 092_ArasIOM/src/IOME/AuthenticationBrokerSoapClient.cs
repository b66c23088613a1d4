namespace Aras.IOME
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal class AuthenticationBrokerSoapClient : System.ServiceModel.ClientBase<AuthenticationBrokerSoap>, AuthenticationBrokerSoap
    {
        
        public AuthenticationBrokerSoapClient()
        {
        }
        
#if NETFRAMEWORK // ClientBase reads no endpoint configuration by name on .NET
        public AuthenticationBrokerSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public AuthenticationBrokerSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public AuthenticationBrokerSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
#endif

        public AuthenticationBrokerSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetFileDownloadTokenResponse AuthenticationBrokerSoap.GetFileDownloadToken(GetFileDownloadTokenRequest request)
        {
            return base.Channel.GetFileDownloadToken(request);
        }
        
        public string GetFileDownloadToken(FileDownloadParameters param)
        {
            GetFileDownloadTokenRequest inValue = new GetFileDownloadTokenRequest();
            inValue.Body = new GetFileDownloadTokenRequestBody();
            inValue.Body.param = param;
            GetFileDownloadTokenResponse retVal = ((AuthenticationBrokerSoap)(this)).GetFileDownloadToken(inValue);
            return retVal.Body.GetFileDownloadTokenResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetFileDownloadTokenResponse> AuthenticationBrokerSoap.GetFileDownloadTokenAsync(GetFileDownloadTokenRequest request)
        {
            return base.Channel.GetFileDownloadTokenAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetFileDownloadTokenResponse> GetFileDownloadTokenAsync(FileDownloadParameters param)
        {
            GetFileDownloadTokenRequest inValue = new GetFileDownloadTokenRequest();
            inValue.Body = new GetFileDownloadTokenRequestBody();
            inValue.Body.param = param;
            return ((AuthenticationBrokerSoap)(this)).GetFileDownloadTokenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValidateFileDownloadTokenResponse AuthenticationBrokerSoap.ValidateFileDownloadToken(ValidateFileDownloadTokenRequest request)
        {
            return base.Channel.ValidateFileDownloadToken(request);
        }
        
        public void ValidateFileDownloadToken(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenRequest inValue = new ValidateFileDownloadTokenRequest();
            inValue.Body = new ValidateFileDownloadTokenRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadToken(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ValidateFileDownloadTokenResponse> AuthenticationBrokerSoap.ValidateFileDownloadTokenAsync(ValidateFileDownloadTokenRequest request)
        {
            return base.Channel.ValidateFileDownloadTokenAsync(request);
        }
        
        public System.Threading.Tasks.Task<ValidateFileDownloadTokenResponse> ValidateFileDownloadTokenAsync(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenRequest inValue = new ValidateFileDownloadTokenRequest();
            inValue.Body = new ValidateFileDownloadTokenRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            return ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadTokenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValidateFileDownloadTokenAndPromoteResponse AuthenticationBrokerSoap.ValidateFileDownloadTokenAndPromote(ValidateFileDownloadTokenAndPromoteRequest request)
        {
            return base.Channel.ValidateFileDownloadTokenAndPromote(request);
        }
        
        public string ValidateFileDownloadTokenAndPromote(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenAndPromoteRequest inValue = new ValidateFileDownloadTokenAndPromoteRequest();
            inValue.Body = new ValidateFileDownloadTokenAndPromoteRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            ValidateFileDownloadTokenAndPromoteResponse retVal = ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadTokenAndPromote(inValue);
            return retVal.Body.ValidateFileDownloadTokenAndPromoteResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ValidateFileDownloadTokenAndPromoteResponse> AuthenticationBrokerSoap.ValidateFileDownloadTokenAndPromoteAsync(ValidateFileDownloadTokenAndPromoteRequest request)
        {
            return base.Channel.ValidateFileDownloadTokenAndPromoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<ValidateFileDownloadTokenAndPromoteResponse> ValidateFileDownloadTokenAndPromoteAsync(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenAndPromoteRequest inValue = new ValidateFileDownloadTokenAndPromoteRequest();
            inValue.Body = new ValidateFileDownloadTokenAndPromoteRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            return ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadTokenAndPromoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValidateFileDownloadTokenAndPromoteAccessTokenResponse AuthenticationBrokerSoap.ValidateFileDownloadTokenAndPromoteAccessToken(ValidateFileDownloadTokenAndPromoteAccessTokenRequest request)
        {
            return base.Channel.ValidateFileDownloadTokenAndPromoteAccessToken(request);
        }
        
        public string ValidateFileDownloadTokenAndPromoteAccessToken(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenAndPromoteAccessTokenRequest inValue = new ValidateFileDownloadTokenAndPromoteAccessTokenRequest();
            inValue.Body = new ValidateFileDownloadTokenAndPromoteAccessTokenRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            ValidateFileDownloadTokenAndPromoteAccessTokenResponse retVal = ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadTokenAndPromoteAccessToken(inValue);
            return retVal.Body.ValidateFileDownloadTokenAndPromoteAccessTokenResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ValidateFileDownloadTokenAndPromoteAccessTokenResponse> AuthenticationBrokerSoap.ValidateFileDownloadTokenAndPromoteAccessTokenAsync(ValidateFileDownloadTokenAndPromoteAccessTokenRequest request)
        {
            return base.Channel.ValidateFileDownloadTokenAndPromoteAccessTokenAsync(request);
        }
        
        public System.Threading.Tasks.Task<ValidateFileDownloadTokenAndPromoteAccessTokenResponse> ValidateFileDownloadTokenAndPromoteAccessTokenAsync(string token, FileDownloadParameters param)
        {
            ValidateFileDownloadTokenAndPromoteAccessTokenRequest inValue = new ValidateFileDownloadTokenAndPromoteAccessTokenRequest();
            inValue.Body = new ValidateFileDownloadTokenAndPromoteAccessTokenRequestBody();
            inValue.Body.token = token;
            inValue.Body.param = param;
            return ((AuthenticationBrokerSoap)(this)).ValidateFileDownloadTokenAndPromoteAccessTokenAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetFilesDownloadTokensResponse AuthenticationBrokerSoap.GetFilesDownloadTokens(GetFilesDownloadTokensRequest request)
        {
            return base.Channel.GetFilesDownloadTokens(request);
        }
        
        public ArrayOfString GetFilesDownloadTokens(ArrayOfFileDownloadParameters parameters)
        {
            GetFilesDownloadTokensRequest inValue = new GetFilesDownloadTokensRequest();
            inValue.Body = new GetFilesDownloadTokensRequestBody();
            inValue.Body.parameters = parameters;
            GetFilesDownloadTokensResponse retVal = ((AuthenticationBrokerSoap)(this)).GetFilesDownloadTokens(inValue);
            return retVal.Body.GetFilesDownloadTokensResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetFilesDownloadTokensResponse> AuthenticationBrokerSoap.GetFilesDownloadTokensAsync(GetFilesDownloadTokensRequest request)
        {
            return base.Channel.GetFilesDownloadTokensAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetFilesDownloadTokensResponse> GetFilesDownloadTokensAsync(ArrayOfFileDownloadParameters parameters)
        {
            GetFilesDownloadTokensRequest inValue = new GetFilesDownloadTokensRequest();
            inValue.Body = new GetFilesDownloadTokensRequestBody();
            inValue.Body.parameters = parameters;
            return ((AuthenticationBrokerSoap)(this)).GetFilesDownloadTokensAsync(inValue);
        }
    }
}

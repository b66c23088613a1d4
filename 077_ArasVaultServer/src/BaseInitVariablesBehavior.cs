/*
 * Per-request setup and checks run before a Vault request is handled. The constructor takes the
 * server object shared with the request. InitGlobalVariables fills that object's URL, SOAP action,
 * token identity and transaction from the request. CheckGlobalVariables then rejects requests that
 * still lack a database or user name.
 */
using System;
using System.Linq;
using Aras.Vault.Server.Exceptions;


namespace Aras.Vault.Server
{
    internal class BaseInitVariablesBehavior
    {
        protected readonly VaultServer Vault;
        private readonly Plugins.Abstractions.IInnovatorServerUrlProvider _innovatorServerUrlProvider;

        public BaseInitVariablesBehavior(VaultServer server, Plugins.Abstractions.IInnovatorServerUrlProvider innovatorServerUrlProvider)
        {
            Vault = server;
            _innovatorServerUrlProvider = innovatorServerUrlProvider;
        }

        public virtual bool InitGlobalVariables()
        {
            // ConfigureVaultServerOptions sets this flag when startup configuration fails. From
            // then on every request ends here with the stored reason appended.
            if (Vault.VaultServerOptions.InitAppFailedFlag)
            {
                throw new SoapFaultException("Initialization of Application Failed.\r\n"
                    + Vault.VaultServerOptions.AppFailedReasonFlag);
            }

            Vault.InnovatorServerUrl = _innovatorServerUrlProvider.GetInnovatorServerUrl();

            // 'HTTP_SOAPAACTION' header is replaced with 'SOAPAction'  since ArasInnovator 4.2SP3
            Vault.SoapAction = Vault.Request.Headers.Get("SOAPAction");
            // for Common Services support
            if (String.IsNullOrEmpty(Vault.SoapAction))
            {
                // Falls back to the form only when the header is absent or empty.
                Vault.SoapAction = Vault.Request.Form.Get("SOAPAction");
            }

            // Reads any token information the validation middleware attached to the HTTP context.
            // When it is non-null, it is also what lets CheckGlobalVariables skip the user-name
            // check.
            Vault._tokenValidationInfo = Aras.OAuth.TokenValidation.TokenValidationInfoHelper.Get(Vault.Request.HttpRequest.HttpContext);

            // if token is available from http context, use that
            if (Vault._tokenValidationInfo != null)
            {
                Vault.DatabaseName = Vault._tokenValidationInfo.Database;
                Vault._userName = Vault._tokenValidationInfo.User;
            }

            string transactionId = Vault.Request.Headers["TRANSACTIONID"];

            // for Common Services support
            transactionId ??= Vault.Request.Form.Get("TRANSACTIONID");

            if (transactionId != null)
            {
                Vault.RestoreTransaction(transactionId);
            }
            
            // In this base implementation the method either throws or returns true.
            return true;
        }

        public virtual void CheckGlobalVariables()
        {
            if (string.IsNullOrEmpty(Vault.DatabaseName))
            {
                VaultServer.SendErrorAndStopMissing("Database name");
                return;
            }

            // A missing user name is only an error when no token was validated, because the token
            // itself supplies the user.
            if (Vault._tokenValidationInfo == null && string.IsNullOrEmpty(Vault._userName))
            {
                VaultServer.SendErrorAndStopMissing("User name");
                return;
            }

        }
    }
}

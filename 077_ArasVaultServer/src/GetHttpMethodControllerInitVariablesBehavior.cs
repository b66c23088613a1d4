/*
 * Fills request variables for GET requests. A request with no SOAP action is treated as a file
 * download, and the collected values are checked afterwards.
 */
using System.Net;
using Aras.Vault.Server.Exceptions;

namespace Aras.Vault.Server
{
    using Aras.Vault.Server.Plugins.Abstractions;

    internal class GetHttpMethodControllerInitVariablesBehavior: BaseInitVariablesBehavior
    {
        public GetHttpMethodControllerInitVariablesBehavior(VaultServer server,
            IInnovatorServerUrlProvider innovatorServerUrlProvider) : base(server, innovatorServerUrlProvider)
        {
        }

        public override bool InitGlobalVariables()
        {
            base.InitGlobalVariables();
            if (string.IsNullOrEmpty(Vault.SoapAction))
            {
                Vault.SoapAction = "GetFile";
                bool isUserNameEmpty = string.IsNullOrEmpty(Vault._userName);
                // Anonymous download is refused only when the config enforces credentials. The
                // fault carries 404 rather than 401 and is thrown before CheckGlobalVariables
                // runs.
                if (isUserNameEmpty && Vault.VaultServerOptions.EnforceUserCredentials)
                {
                    throw new SoapFaultException("Set EnforceUserCredentials=0 in Vault Config to allow anonymous access.",
                        HttpStatusCode.NotFound);
                }
            }

            CheckGlobalVariables();

            return true;
        }
    }
}

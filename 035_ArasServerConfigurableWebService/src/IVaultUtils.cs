/*
 * Declares vault helpers for sending a request with a SOAP action, content type and transaction
 * id, and parsing a request body. They also build commit transaction AML and its body, read a
 * response's text and fault message, and get the vault's id and URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.OAuth;
using Aras.Server.Vault;

namespace Aras.Server.ConfigurableWebServices;

internal interface IVaultUtils
{
    HttpWebResponse MakeVaultRequest(string soapAction, string body, string transactionId, string contentType);
    T ParseRequest<T>(string requestBody);
    string BuildCommitTransactionRequestBody(string aml, string boundary);
    string BuildCommitTransactionAml(CommitTransactionRequestModel request);
    string GetResponseText(HttpWebResponse vaultResponse);
    bool TryGetFaultMesage(string responseText, out string vaultErrorMessage);
    (string vaultId, string vaultUrl) GetVaultInfo(bool getExternalUrl = false);
}

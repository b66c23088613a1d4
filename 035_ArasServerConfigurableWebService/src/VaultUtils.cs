/*
 * Talks to the current user's default vault server and prepares the data sent to it.
 * MakeVaultRequest posts a UTF-8 body to the vault URL resolved by GetVaultInfo, through a request
 * sender that impersonates the logged-on user. The other methods build a commit-transaction body,
 * which is a SOAP envelope of File add items wrapped in a multipart form part. They also
 * deserialize JSON requests, read response text and pull a readable SOAP fault message out of it.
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

namespace Aras.Server.ConfigurableWebServices
{
	internal class VaultUtils : IVaultUtils
	{
		private readonly IFileExchangeUtils _fileExchangeUtils;
		private readonly IInnovatorContext _innovatorContext;
		private readonly IRequestSenderFactory _requestSenderFactory;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly IDatabase _database;
		private readonly IGetItem _getItem;
		private readonly ICacheVaultServer _cacheVaultServer;
		private readonly IVaultServerUrlProvider _vaultServerUrlProvider;
		private readonly IServerEnvironment _serverEnvironment;

		public VaultUtils(
			IFileExchangeUtils fileExchangeUtils,
			IInnovatorContext innovatorContext,
			IRequestSenderFactory requestSenderFactory,
			ILogonUserInfo logonUserInfo,
			IDatabase database,
			IGetItem getItem,
			ICacheVaultServer cacheVaultServer,
			IVaultServerUrlProvider vaultServerUrlProvider,
			IServerEnvironment serverEnvironment)
		{
			_fileExchangeUtils = fileExchangeUtils;
			_innovatorContext = innovatorContext;
			_requestSenderFactory = requestSenderFactory;
			_logonUserInfo = logonUserInfo;
			_database = database;
			_getItem = getItem;
			_cacheVaultServer = cacheVaultServer;
			_vaultServerUrlProvider = vaultServerUrlProvider;
			_serverEnvironment = serverEnvironment;
		}

		public HttpWebResponse MakeVaultRequest(string soapAction, string body, string transactionId, string contentType)
		{
			byte[] requestBytes = Encoding.UTF8.GetBytes(body);
			// Missing validation info leaves the token null.
			string token = _innovatorContext.TokenValidationInfo?.Token;

			(string vaultId, string vaultUrl) = GetVaultInfo();

			// The sender impersonates the logged-on user on this database; the first callback
			// builds the request, and the second writes the body bytes into its stream.
			return _requestSenderFactory.CreateImpersonateRequestSender(_logonUserInfo.ArasUser, _database.Id, token).GetResponse(
				() =>
				{
					// Every request names the vault, and TransactionId is added only when one is
					// given.
					var requestHeaders = new Dictionary<string, string>
					{
						{ "VaultId", vaultId },
					};

					if (transactionId != null)
					{
						requestHeaders.Add("TransactionId", transactionId);
					}

					// The content length is the UTF-8 byte count, which can exceed the string
					// length for non-ASCII text.
					HttpWebRequest httpWebRequest = VaultServer.CreateRequestToVaultServer(
						vaultServerUrlPattern: vaultUrl,
						httpMethod: 0,
						responseMethodName: soapAction,
						requestHeaders: requestHeaders,
						contentLength: requestBytes.Length);

					// A null contentType leaves whatever content type the request was created
					// with.
					if (contentType != null)
					{
						httpWebRequest.ContentType = contentType;
					}

					return httpWebRequest;
				},
				(requestStream) =>
				{
					requestStream.Write(requestBytes, 0, requestBytes.Length);
				});
		}

		public T ParseRequest<T>(string requestBody)
		{
			// Property names match case-insensitively, so "files" and "Files" bind to the same
			// property.
			return JsonSerializer.Deserialize<T>(requestBody, new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true,
			});
		}

		public string BuildCommitTransactionRequestBody(string aml, string boundary)
		{
			// Produces one form-data part named XmlData followed by the closing boundary; with
			// boundary "b", the body starts with "--b" and ends with "--b--".
			return $"--{boundary}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Disposition: form-data; name=XmlData\r\n\r\n{aml}\r\n--{boundary}--\r\n";
		}

		/// <summary>
		/// Each file becomes an add-action Item of type File with its id and filename, and
		/// file_type is set only when the content type names a FileType that the lookup finds.
		/// </summary>
		public string BuildCommitTransactionAml(CommitTransactionRequestModel request)
		{
			var xDoc = new XmlDocument();
			xDoc.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><AML></AML></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			XmlNode rootNode = xDoc.SelectSingleNode("//AML");

			foreach (var file in request.Files)
			{
				var xmlElement = xDoc.CreateElement("Item");
				rootNode.AppendChild(xmlElement);

				AddXmlAttribute(xmlElement, "action", "add");
				AddXmlAttribute(xmlElement, "type", "File");
				AddXmlAttribute(xmlElement, "id", file.Id);
				AddXmlProperty(xmlElement, "filename", file.Name);

				if (file.ContentType != null && TryGetFileTypeId(file.ContentType, out string fileTypeId))
				{
					AddXmlProperty(xmlElement, "file_type", fileTypeId);
				}
			}

			return xDoc.OuterXml;
		}

		public string GetResponseText(HttpWebResponse vaultResponse)
		{
			using (StreamReader responseReader = new StreamReader(vaultResponse.GetResponseStream()))
			{
				return responseReader.ReadToEnd();
			}
		}

		public bool TryGetFaultMesage(string responseText, out string vaultErrorMessage)
		{
			if (string.IsNullOrWhiteSpace(responseText))
			{
				vaultErrorMessage = null;

				return false;
			}

			try
			{
				var xDoc = new XmlDocument();
				xDoc.LoadXml(responseText);

				if (Soap.HasAnyFault(xDoc))
				{
					vaultErrorMessage = Soap.GetHumanReadableFaultMessage(xDoc);
					// Line breaks become spaces and double quotes become single quotes, then the
					// message is trimmed.
					vaultErrorMessage = vaultErrorMessage.Replace("\r\n", " ", StringComparison.Ordinal).Replace('\n', ' ').Replace('"', '\'').Trim();

					return true;
				}
			}
			catch (XmlException)
			{
				// Text is Ok, not soap exception.
				vaultErrorMessage = null;
				// Text that is not XML is treated as a response without a fault.
				return false;
			}

			// Well-formed XML without a fault also yields false.
			vaultErrorMessage = null;
			return false;
		}

		public (string vaultId, string vaultUrl) GetVaultInfo(bool getExternalUrl = false)
		{
			// The vault is the one set as the current user's default, and its details come from
			// the vault server cache.
			string vaultId = _fileExchangeUtils.GetUserDefaultVaultUrl().getID();
			VaultInfo vaultInfo = _cacheVaultServer.GetVaultInfo(vaultId);

			// getExternalUrl uses the stored URL pattern as it is, otherwise the URL provider
			// derives one from the vault info; either way the result then passes through
			// TransformUrl.
			string vaultUrl = getExternalUrl ? vaultInfo.VaultUrlPattern : _vaultServerUrlProvider.GetVaultServerUrlPattern(vaultInfo);
			vaultUrl = _serverEnvironment.TransformUrl(vaultUrl);

			return (vaultId, vaultUrl);
		}

		private bool TryGetFileTypeId(string fileTypeName, out string fileTypeId)
		{
			var resultItemDoc = BaseXml.CreateNewXMLDocument();
			var getFileTypeByNameDoc = BaseXml.CreateNewXMLDocument();
			// The name is XML-escaped before it goes into the AML, so characters such as < or & do
			// not break the query.
			getFileTypeByNameDoc.LoadXml($"<Item type='FileType' action='get'>\r\n\t\t\t\t\t<name>{System.Security.SecurityElement.Escape(fileTypeName)}</name>\r\n\t\t\t\t</Item>");
			_getItem.GetItem(getFileTypeByNameDoc, resultItemDoc);

			// A fault returns false and leaves file_type unset on the caller's Item.
			if (Soap.HasAnyFault(resultItemDoc))
			{
				fileTypeId = null;
				return false;
			}

			// The id of the first returned Item is used.
			XmlNode fileTypeIdNode = Soap.GetResultNodeFromResponse(resultItemDoc).SelectSingleNode("./Item/id");
			fileTypeId = fileTypeIdNode.InnerText;

			return true;
		}

		private static void AddXmlAttribute(XmlElement xmlElement, string attributeName, string attributeValue)
		{
			var xAttribute = xmlElement.OwnerDocument.CreateAttribute(attributeName);
			xAttribute.Value = attributeValue;
			xmlElement.Attributes.Append(xAttribute);
		}

		private static void AddXmlProperty(XmlElement xmlElement, string propertyName, string propertyValue)
		{
			XmlElement fileNameElement = xmlElement.OwnerDocument.CreateElement(propertyName);
			// InnerText escapes any markup in the value, so it is stored as plain text.
			fileNameElement.InnerText = propertyValue;
			xmlElement.AppendChild(fileNameElement);
		}
	}
}

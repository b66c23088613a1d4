using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM.ServerExtensions;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// The server's link to its vault servers over HTTP.
	/// </summary>
	internal class VaultServer : IVaultServer
	{
		private readonly IDatabase _database;
		private readonly IServerEnvironment _serverEnvironment;
		private readonly IErrorLookup _errorLookup;
		private readonly ILogonUserInfo _logonUserInfo;
		private readonly Lazy<IApplyItem> _applyItem;
		private readonly IInnovatorContext _context;
		private readonly IAuthenticatorFactory _authenticatorFactory;

		public VaultServer(IDatabase database, IServerEnvironment serverEnvironment, IErrorLookup errorLookup, ILogonUserInfo logonUserInfo, Lazy<IApplyItem> applyItem,
			IInnovatorContext context, IAuthenticatorFactory authenticatorFactory)
		{
			_database = database;
			_serverEnvironment = serverEnvironment;
			_errorLookup = errorLookup;
			_logonUserInfo = logonUserInfo;
			_applyItem = applyItem;
			_context = context;
			_authenticatorFactory = authenticatorFactory;
		}

		public void TransformVaultServerUrl(XmlDocument inDom, XmlDocument outDom)
		{
			string vaultId = inDom.GetNotNullRequestItem(_errorLookup).GetNotEmptyId(_errorLookup);
			VaultInfo vault = VaultInfo.GetInstance(vaultId, _database.InnDatabase)
				?? throw new InnovatorServerException(_errorLookup.Lookup("VaultNotFound", vaultId));
			Soap.SetResult(outDom, _serverEnvironment.TransformUrl(vault.VaultUrlPattern));
		}

		/// <summary>
		/// The File event item a vault server reports (idlist, event, its vault in a Located
		/// relationship) is the item that the item action replicate takes: the reported files are
		/// queued for replication by the rules of that vault.
		/// </summary>
		public void ApplyVaultServerEvents(XmlDocument inDom, XmlDocument outDom)
		{
			inDom.GetNotNullRequestItem(_errorLookup).SetAttribute("action", "replicate");
			_applyItem.Value.ApplyItem(inDom, outDom);
		}

		/// <summary>
		/// A request to the vault server's URL: a POST of contentLength bytes when httpMethod is 0, else a GET.
		/// The vault method to run goes in the SOAPACTION header, beside the given headers.
		/// </summary>
		public static System.Net.HttpWebRequest CreateRequestToVaultServer(string vaultServerUrlPattern, int httpMethod, string responseMethodName,
			IDictionary<string, string> requestHeaders, long contentLength)
		{
#pragma warning disable SYSLIB0014
			var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(vaultServerUrlPattern);
#pragma warning restore SYSLIB0014
			request.Method = httpMethod == 0 ? "POST" : "GET";
			request.Headers.Add("SOAPACTION", responseMethodName);
			foreach (var header in requestHeaders ?? new Dictionary<string, string>())
			{
				request.Headers.Add(header.Key, header.Value);
			}
			if (httpMethod == 0)
			{
				request.ContentLength = contentLength;
			}
			return request;
		}

		public void SendRequestToVaultServer(VaultInfo vaultInfo, string requestXml, string soapAction, XmlDocument replyDom,
			IEnumerable<KeyValuePair<string, string>> headers, string userName, bool throwOnError, int timeout)
		{
			try
			{
				using var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) };
				using var request = new HttpRequestMessage(HttpMethod.Post, vaultInfo.VaultUrlPattern)
				{
					Content = new StringContent(requestXml, Encoding.UTF8, "text/xml"),
				};
				request.Headers.Add("SOAPACTION", soapAction);
				request.Headers.Add("AUTHUSER", userName);
				request.Headers.Add("DATABASE", _logonUserInfo.ArasDataBaseName);
				foreach (var header in headers ?? Array.Empty<KeyValuePair<string, string>>())
				{
					request.Headers.Add(header.Key, header.Value);
				}
				// The vault wants an access token: one impersonating the user, the caller's own while it holds.
				_authenticatorFactory.CreateImpersonateAuthenticator(userName, _logonUserInfo.ArasDataBaseName, _context.TokenValidationInfo?.Token)
					.PreAuthenticate(request);
				using HttpResponseMessage response = client.Send(request);
				replyDom.LoadXml(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
			}
			catch (Exception ex) when (!throwOnError && ex is HttpRequestException or TaskCanceledException or XmlException)
			{
				Soap.SetErrorMessage(replyDom, FaultCodes.Aras_GeneralServerFault,
					$"The vault server '{vaultInfo.Name}' did not answer: {ex.Message}");
			}
		}
	}
}

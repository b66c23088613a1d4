using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;

namespace Aras.IOM
{
    /// <summary>
    /// Sends each action as a SOAP request to the server's InnovatorServer.aspx: the action in the
    /// SOAPACTION header, the AML inside an element of the action's name in the SOAP body. The
    /// reply, a fault included, is loaded into outDom. Subclasses put the credentials on.
    /// </summary>
    public abstract class ServerConnectionBase : IServerConnection, IDisposable
    {
        internal const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly HttpClient _client;

        protected ServerConnectionBase(string innovatorServerUrl)
        {
            // A base URL gets the server's path, as the OAuth discovery of the same URL does.
            if (!innovatorServerUrl.EndsWith("InnovatorServer.aspx", StringComparison.OrdinalIgnoreCase))
            {
                innovatorServerUrl = innovatorServerUrl.TrimEnd('/') + "/Server/InnovatorServer.aspx";
            }
            Url = new Uri(innovatorServerUrl);
            _client = new HttpClient(new SocketsHttpHandler { CookieContainer = new CookieContainer() }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        public Uri Url { get; }

        /// <summary>
        /// When set, every request goes through it, so it may resend with other credentials.
        /// </summary>
        public IRequestSender RequestSender { get; set; }

        /// <summary>Milliseconds the request may take until the reply's headers are in.</summary>
        public int Timeout { get; set; } = 100000;

        /// <summary>Milliseconds reading the reply's body may take.</summary>
        public int ReadWriteTimeout { get; set; } = 300000;

        public abstract string getUserID();

        public abstract string GetDatabaseName();

        public virtual void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
        {
            string body = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"" + SoapNamespace + "\"><SOAP-ENV:Body><" + actionName + ">"
                + inDom?.DocumentElement?.OuterXml + "</" + actionName + "></SOAP-ENV:Body></SOAP-ENV:Envelope>";
            using var response = Send(HttpMethod.Post, Url, actionName, () => new StringContent(body, Encoding.UTF8, "text/xml"), true);
            LoadReply(response, outDom);
        }

        /// <summary>
        /// Loads the reply, a fault included, into outDom; a failed reply that is no XML becomes a fault.
        /// </summary>
        private void LoadReply(HttpResponseMessage response, XmlDocument outDom)
        {
            string reply;
            using (var reading = new System.Threading.CancellationTokenSource(ReadWriteTimeout))
            {
                reply = response.Content.ReadAsStringAsync(reading.Token).GetAwaiter().GetResult();
            }
            try
            {
                outDom.LoadXml(reply);
                return;
            }
            catch (XmlException) when (!response.IsSuccessStatusCode)
            {
            }
            outDom.LoadXml(MakeFault(((int)response.StatusCode).ToString(System.Globalization.CultureInfo.InvariantCulture),
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "Response status code does not indicate success: {0} ({1}).", (int)response.StatusCode, response.ReasonPhrase)));
        }

        /// <summary>The URL type used for the vault when a caller names none (uploads, downloads).</summary>
        public VaultUrlType DefaultVaultUrlType { get; set; }

        /// <summary>
        /// A URL that reads the file from the first vault it is located in: the vault's internal URL
        /// for InternalUrl when it has one, else its public URL. SecurityToken adds a download token
        /// from the server's AuthenticationBroker, so the URL works without other credentials.
        /// </summary>
        public virtual string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType)
        {
            var file = GetItem("<Item type='File' action='get' select='filename'><Relationships><Item type='Located' action='get' select='related_id'/></Relationships></Item>", fileId);
            var located = file.getRelationships("Located");
            if (located.getItemCount() == 0)
            {
                throw new InvalidOperationException("File " + fileId + " is located in no vault.");
            }
            string vaultId = located.getItemByIndex(0).getProperty("related_id");
            string database = GetDatabaseName();
            string url = VaultUrl(vaultId, vaultUrlType) + "?dbName=" + Uri.EscapeDataString(database ?? string.Empty) + "&fileId=" + Uri.EscapeDataString(fileId)
                + "&fileName=" + Uri.EscapeDataString(file.getProperty("filename", string.Empty)) + "&vaultId=" + Uri.EscapeDataString(vaultId);
            if (type != UrlType.SecurityToken)
            {
                return url;
            }
            string json = System.Text.Json.JsonSerializer.Serialize(new { param = new { fileId, dbName = database } });
            using var response = Send(HttpMethod.Post, new Uri(Url, "AuthenticationBroker.asmx/GetFileDownloadToken"), null, () => new StringContent(json, Encoding.UTF8, "application/json"), true);
            response.EnsureSuccessStatusCode();
            using var reply = System.Text.Json.JsonDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            return url + "&token=" + Uri.EscapeDataString(reply.RootElement.GetProperty("d").GetString());
        }

        /// <summary>
        /// Sends the AML with the files (file id to path) as one multipart POST to the user's
        /// default vault: the AML in the XMLdata field, each file under its id. The vault stores
        /// the files and applies the AML on the server; its reply is returned.
        /// </summary>
        internal Item ApplyWithFiles(XmlDocument inDom, IDictionary<string, string> files)
        {
            var user = GetItem("<Item type='User' action='get' select='default_vault'/>", getUserID());
            var vaultUrl = new Uri(VaultUrl(user.getProperty("default_vault"), DefaultVaultUrlType));
            var streams = new List<Stream>();
            try
            {
                using var response = Send(HttpMethod.Post, vaultUrl, "ApplyAML", () =>
                {
                    var content = new MultipartFormDataContent { { new StringContent(inDom.OuterXml, Encoding.UTF8), "XMLdata" } };
                    foreach (var file in files)
                    {
                        var stream = File.OpenRead(file.Value);
                        streams.Add(stream);
                        content.Add(new StreamContent(stream), file.Key, Path.GetFileName(file.Value));
                    }
                    return content;
                }, true);
                var outDom = new XmlDocument { XmlResolver = null };
                LoadReply(response, outDom);
                return new Item(this, outDom);
            }
            finally
            {
                streams.ForEach(s => s.Dispose());
            }
        }

        private string VaultUrl(string vaultId, VaultUrlType vaultUrlType)
        {
            var vault = GetItem("<Item type='Vault' action='get' select='vault_url,vault_url_internal'/>", vaultId);
            string url = vaultUrlType == VaultUrlType.InternalUrl ? vault.getProperty("vault_url_internal") : null;
            return string.IsNullOrEmpty(url) ? vault.getProperty("vault_url") : url;
        }

        private Item GetItem(string aml, string id)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(aml);
            inDom.DocumentElement.SetAttribute("id", id);
            var result = Item.Call(this, "ApplyItem", inDom);
            if (result.isError())
            {
                throw new InvalidOperationException(result.getErrorString());
            }
            return result;
        }

        /// <summary>
        /// Sends once with the credentials at hand; a reply refused as unauthenticated is sent
        /// once more with fresh ones when the subclass can renew them.
        /// </summary>
        internal HttpResponseMessage Send(HttpMethod method, Uri url, string actionName, Func<HttpContent> content, bool firstTry)
        {
            Func<HttpRequestMessage> create = () =>
            {
                var request = new HttpRequestMessage(method, url) { Content = content?.Invoke() };
                if (actionName != null)
                {
                    request.Headers.Add("SOAPACTION", actionName);
                }
                AddCredentials(request, !firstTry);
                return request;
            };
            Func<HttpRequestMessage, HttpResponseMessage> send = request =>
            {
                using var cancellation = new System.Threading.CancellationTokenSource(Timeout);
                return _client.Send(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
            };
            var response = RequestSender != null ? RequestSender.GetResponse(create, send) : send(create());
            if (firstTry && IsUnauthenticated(response) && CanRenewCredentials)
            {
                response.Dispose();
                return Send(method, url, actionName, content, false);
            }
            return response;
        }

        protected abstract void AddCredentials(HttpRequestMessage request, bool renew);

        protected abstract bool IsUnauthenticated(HttpResponseMessage response);

        protected abstract bool CanRenewCredentials { get; }

        internal static string MakeFault(string faultCode, string faultString)
        {
            var doc = new XmlDocument();
            var envelope = doc.AppendChild(doc.CreateElement("SOAP-ENV", "Envelope", SoapNamespace));
            var fault = envelope.AppendChild(doc.CreateElement("SOAP-ENV", "Body", SoapNamespace)).AppendChild(doc.CreateElement("SOAP-ENV", "Fault", SoapNamespace));
            fault.AppendChild(doc.CreateElement("faultcode")).InnerText = faultCode;
            fault.AppendChild(doc.CreateElement("faultstring")).InnerText = faultString;
            return doc.OuterXml;
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}

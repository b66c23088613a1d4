/*
 * Sends AML requests and file downloads to the vault server over HTTP. Both calls give
 * requestSender a factory that builds the message and a delegate that sends it through a fresh
 * named HttpClient, so how and when the request is sent stays with requestSender. SendRequestAsync
 * posts the AML as UTF-8 text/xml and parses the reply into an XmlDocument. DownloadFile streams a
 * GET response into a vault file, checks the written size against Content-Length and deletes the
 * file on an I/O failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Vault.Server.Interface;

namespace Aras.Vault.Server.Utils
{
    internal class VaultRequestService : IVaultRequestService
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public VaultRequestService(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
        }

        public async Task<XmlDocument> SendRequestAsync(IRequestSender requestSender, Uri url, string aml, 
            IEnumerable<KeyValuePair<string,string>> headers)
        {
            // The message is built inside a factory rather than up front, and the headers are
            // enumerated each time that factory runs.
            var httpResponseMessage = await requestSender.GetResponseAsync(() =>
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new StringContent(GetRequestContent(aml), Encoding.UTF8, MediaTypeNames.Text.Xml)
                    };

                    foreach (var header in headers)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }

                    return request;
                },
                async requestMessage =>
                {
                    // Disposing a client from IHttpClientFactory leaves the pooled handler alive,
                    // so creating a client per send is cheap.
                    using var httpClient = _httpClientFactory.CreateClient("Aras.Vault.Server.HttpClient");
                    
                    var response = await httpClient
                        .SendAsync(requestMessage)
                        .ConfigureAwait(false);
                    return response;
                })
            .ConfigureAwait(false);
            return await GetResponseAsXmlDocument(httpResponseMessage);
        }

        public async Task DownloadFile(IRequestSender requestSender, Uri url, IVaultFile vf,
            IEnumerable<KeyValuePair<string,string>> headers)
        {
            // Only HttpRequestException and IOException are handled here; any other failure
            // propagates and leaves whatever was written in place.
            try
            {
                using var responseMessage = await requestSender.GetResponseAsync(() =>
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, url);

                        foreach (var header in headers)
                        {
                            request.Headers.Add(header.Key, header.Value);
                        }

                        return request;
                    },
                    async requestMessage =>
                    {
                        using var httpClient = _httpClientFactory.CreateClient("Aras.Vault.Server.HttpClient");
                        // No-cache and no-store are set on this client's default headers, so they
                        // reach only this download's request.
                        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };

                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is streamed into the file instead of being buffered in memory.
                        var response = await httpClient
                            .SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead)
                            .ConfigureAwait(false);
                        return response;
                    })
                    .ConfigureAwait(false);

                // A response without Content-Length converts null to 0, so the later size check
                // then passes only for an empty body.
                var contentLength = Convert.ToInt64(responseMessage.Content.Headers.ContentLength, CultureInfo.InvariantCulture);
                await using var sourceStream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // Vault File implementations can use a cloud storage
                // For example Azure Storage starts writing after the stream is disposed
                // It's essential to change the rules of working with the Vault File,
                // Dispose MUST flush the changes and not Close
                // In this way we can define a Downloaded File state
                await using var fileStream = await vf.OpenWriteAsync();

                // Copies in blocks of BufferSizeForCopyBetweenStreams (80 KB) and flushes before
                // Position is read as the written size.
                await sourceStream.CopyToAsync(fileStream, Utils.BufferSizeForCopyBetweenStreams).ConfigureAwait(false);
                await fileStream.FlushAsync().ConfigureAwait(false);

                // With Content-Length 1000 and only 900 bytes copied, Position is 900, so this
                // throws IOException and the catch below deletes the file.
                if (fileStream.Position != contentLength)
                {
                    throw new IOException("Size of downloaded file does not match expected file size.");
                }
            }
            catch (HttpRequestException ex)
            {
                // The new exception wraps the original and puts its status code and any inner
                // message into the text.
                var message = string.Format(CultureInfo.InvariantCulture, "Vault Server: {0} {1} {2}", ex.StatusCode, ex.Message,
                    ex.InnerException != null ? " InnerException: " + ex.InnerException.Message : string.Empty);
                throw new HttpRequestException(message, ex);
            }
            catch (IOException)
            {
                // Delete the partially written file
                try
                {
                    // The using declarations end with the try block, so the file stream is already
                    // disposed when the delete runs. A failed delete is swallowed so that the
                    // original IOException is what propagates.
                    await vf.DeleteAsync();
                }
                catch
                {
                    // ignored
                }
                throw;
            }
        }

        private static string GetRequestContent(string aml)
        {
            // AML without an XML declaration gets one prepended, so "<AML/>" becomes "<?xml
            // version='1.0' encoding='utf-8' ?><AML/>"; text that already starts with "<?xml" is
            // sent as is.
            var body = aml.StartsWith("<?xml", StringComparison.Ordinal) ? aml : @"<?xml version='1.0' encoding='utf-8' ?>" + aml;
            return body;
        }

        private static async Task<XmlDocument> GetResponseAsXmlDocument(HttpResponseMessage responseMessage)
        {
            var result = XmlUtils.CreateXmlDocument();

            // Vault server passed an empty body in a response, if an exception was thrown or a standard http status code was given.
            // For example "304 Not Modified" or "415 Unsupported Media Type" etc.
            if (responseMessage.Content != null)
            {
                var bytes = await responseMessage.Content.ReadAsByteArrayAsync();
                // Unlike HttpRequestService, this does not dispose the response,
                // and an empty body leaves the document empty.
                if (bytes.Length > 0)
                {
                    // Loading from bytes lets XmlDocument pick the encoding from a byte order mark
                    // or the XML declaration, instead of decoding the body as a string first.
                    result.Load(new MemoryStream(bytes));
                }
            }
            return result;
        }
    }
}

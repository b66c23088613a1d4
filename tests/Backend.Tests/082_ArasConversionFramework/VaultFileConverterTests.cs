/*
 * Tests the vault file converter against two loopback fakes: SoapServer answers the SOAP calls and
 * Vault serves file content and takes uploads. A conversion follows the chain Answer sets up: File
 * SRC1 is Located in vault V1, V1's vault_url is the fake vault, its content is downloaded,
 * UpperCaseConverter writes an upper-cased copy, and that copy is uploaded back with its file
 * type. The other tests call VaultManager directly to check how DownloadFiles asks for ids and
 * reports a server fault.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Exceptions;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Backend.Tests.Support;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.ConversionFramework
{
    public class VaultFileConverterTests
    {
        /// <summary>
        /// Minimal conversion task; the test sets only FileID.
        /// </summary>
        private sealed class Task : IConversionTask
        {
            public string FileID { get; set; }
            public string UserData { get; set; }
        }

        /// <summary>Writes each downloaded file upper-cased beside it as out_NAME.</summary>
        private sealed class UpperCaseConverter : VaultFileConverter
        {
            /// <summary>
            /// For in.txt holding hello, writes out_in.txt holding HELLO in the same folder and
            /// returns it as the only output.
            /// </summary>
            protected override IList<FileInfo> Convert(IDictionary<string, FileInfo> filePaths) =>
                filePaths.Values.Select(file =>
                {
                    var output = new FileInfo(Path.Combine(file.DirectoryName, "out_" + file.Name));
                    File.WriteAllText(output.FullName, File.ReadAllText(file.FullName).ToUpperInvariant());
                    return output;
                }).ToList();

            /// <summary>
            /// Fixed kind and file type id; the test expects upper in the result and FT1 in the
            /// uploaded AML.
            /// </summary>
            protected override string GetFileKind(FileInfo file) => "upper";

            protected override string GetFileTypeId(FileInfo file) => "FT1";

            protected override void Dispose(bool disposing)
            {
            }
        }

        /// <summary>
        /// Plays the vault on 127.0.0.1: a GET gets the content, a POST (an upload) is kept and
        /// answered with the new File's id.
        /// </summary>
        private sealed class Vault : IDisposable
        {
            private readonly HttpListener _listener = new();

            public Vault(string content)
            {
                using (var probe = new TcpListener(IPAddress.Loopback, 0))
                {
                    probe.Start();
                    // Port 0 lets the OS pick a free port, and the probe is stopped so the
                    // listener can bind it; only paths under /vault/ are served.
                    Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/vault/";
                    probe.Stop();
                }
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        // GETs return the fixed content and record their query; POSTs are uploads,
                        // recorded whole and always answered with File NEW1, which becomes the
                        // converted result's id.
                        string reply = content;
                        if (context.Request.HttpMethod == "POST")
                        {
                            Uploads.Enqueue(new StreamReader(context.Request.InputStream).ReadToEnd());
                            reply = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Result><Item type=\"File\" id=\"NEW1\"/></Result></SOAP-ENV:Body></SOAP-ENV:Envelope>";
                        }
                        else
                        {
                            Downloads.Enqueue(context.Request.Url.Query);
                        }
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }
            public ConcurrentQueue<string> Downloads { get; } = new();
            public ConcurrentQueue<string> Uploads { get; } = new();
            /// <summary>
            /// Closing the listener makes GetContextAsync throw, ending the serve loop.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        /// <summary>The server's replies for File, Vault and User gets, as the IOM sends them.</summary>
        private static string Answer(string action, XmlDocument body, string vaultUrl)
        {
            // Picks the reply from the first Item: ValidateUser (the login) gets U1, a User get
            // gives default vault V1, a Vault get gives the fake vault URL, and any other get
            // returns File SRC1 named in.txt and located in V1.
            var item = (XmlElement)body.SelectSingleNode("//Item");
            return action == "ValidateUser" ? "<Result><id>U1</id></Result>"
                : item.GetAttribute("type") == "User" ? "<Result><Item type=\"User\" id=\"U1\"><default_vault>V1</default_vault></Item></Result>"
                : item.GetAttribute("type") == "Vault" ? $"<Result><Item type=\"Vault\" id=\"V1\"><vault_url>{vaultUrl}</vault_url></Item></Result>"
                : "<Result><Item type=\"File\" id=\"SRC1\"><filename>in.txt</filename><Relationships><Item type=\"Located\"><related_id>V1</related_id></Item></Relationships></Item></Result>";
        }

        /// <summary>
        /// Unique temporary folder for downloads and outputs; the caller deletes it.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void Convert_DownloadsTheTaskFileConvertsItAndUploadsTheResultWithItsType()
        {
            string folder = NewFolder();
            using var vault = new Vault("hello");
            using var server = new SoapServer((action, body) => Answer(action, body, vault.Url));
            try
            {
                var connection = new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null);
                connection.Login();
                using var converter = new UpperCaseConverter();

                // Convert runs the whole path: get the File, find its vault, download, convert,
                // upload.
                var results = converter.Convert(new ConversionContext(connection, new Task { FileID = "SRC1" }, NullLogger.Instance, folder));

                var result = Assert.Single(results);
                Assert.Equal("NEW1", result.FileID);
                Assert.Equal("upper", result.Kind);
                // Exactly one GET reached the vault, and it asked for SRC1.
                Assert.Contains("fileId=SRC1", Assert.Single(vault.Downloads));
                // Requests without an idlist, such as the login, give null and are skipped; the
                // first File get must ask for SRC1.
                Assert.Equal("SRC1", server.Requests.Select(r => r.Body.SelectSingleNode("//ApplyAML/AML/Item/@idlist")?.Value).First(v => v != null));
                string upload = Assert.Single(vault.Uploads);
                // The upload AML carries the output name and the GetFileTypeId value, and its
                // content the upper-cased text.
                Assert.Contains("<filename>out_in.txt</filename><file_type>FT1</file_type>", upload);
                Assert.Contains("HELLO", upload);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DownloadFiles_AsksEachIdOnceAndThrowsTheServersError()
        {
            using var server = new SoapServer((action, body) => "<SOAP-ENV:Fault xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><faultcode>SOAP-ENV:Server</faultcode><faultstring>No items of type File found.</faultstring></SOAP-ENV:Fault>");
            using var manager = new VaultManager(new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null), Path.GetTempPath());

            // Ids a, b, a must cost one request whose idlist is a,b: duplicates dropped,
            // first-seen order kept.
            var error = Assert.Throws<ItemErrorException>(() => manager.DownloadFiles(new[] { "a", "b", "a" }));

            Assert.Equal("No items of type File found.", error.Message);
            // The exception keeps the server's error result, whose isError is true.
            Assert.True(error.Error.isError());
            Assert.Equal("a,b", Assert.Single(server.Requests).Body.SelectSingleNode("//Item/@idlist").Value);
        }

        [Fact]
        public void DownloadFiles_WithoutIdsAsksNothing()
        {
            // The handler throws if called, so the empty id list must return an empty result
            // without any request.
            using var server = new SoapServer((action, body) => throw new InvalidOperationException());
            using var manager = new VaultManager(new HttpServerConnection(server.Url, "Main", "admin", "secret", null, null), Path.GetTempPath());

            Assert.Empty(manager.DownloadFiles(new List<string>()));
            Assert.Empty(server.Requests);
        }
    }
}

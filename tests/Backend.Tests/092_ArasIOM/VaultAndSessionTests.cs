/*
 * Runs real HttpServerConnection calls against a scripted loopback listener to check a file upload
 * to a vault and the session context taken from login. Serve answers a fixed number of requests in
 * order through answer. It runs the job on a pool thread with the port, waits up to 20 seconds for
 * the serving loop, and returns what it received in arrival order. The upload test answers the
 * login, the user lookup, the vault lookup and the upload in that sequence. The session test
 * answers only the login and then checks zone and locale conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Aras.IOM;
using Xunit;

namespace Backend.Tests.ArasIOM
{
    public class VaultAndSessionTests
    {
        private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";
        /// <summary>
        /// The id, database and session context returned at login. The de-DE locale and the Eastern
        /// Standard Time zone drive the conversions in the second test.
        /// </summary>
        private const string LoginReply = "<Result><id>U1</id><database>Main</database><i18nsessioncontext><locale>de-DE</locale><time_zone>Eastern Standard Time</time_zone><corporate_to_local_offset>0</corporate_to_local_offset></i18nsessioncontext></Result>";

        /// <summary>
        /// Serves requests on 127.0.0.1, answering each with answer(path, SOAPACTION, body) and
        /// keeping what it received; runs the job against http://127.0.0.1:port/.
        /// </summary>
        private static async Task<List<(string Path, string Action, string Body)>> Serve(int count, Func<string, string, string, int, string> answer, Action<int> job)
        {
            int port;
            // Port 0 lets the OS choose a free port. The probe releases it before HttpListener
            // registers it.
            using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // A plain List, written only by the serving task and read only after that task has
            // finished.
            var received = new List<(string, string, string)>();
            var serve = Task.Run(async () =>
            {
                // Exactly count requests are answered. If fewer arrive, the wait below times out,
                // and any request beyond count gets no reply.
                for (int i = 0; i < count; i++)
                {
                    var context = await listener.GetContextAsync();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    received.Add((context.Request.Url.AbsolutePath, context.Request.Headers["SOAPACTION"], body));
                    // answer receives the port so replies can embed URLs that point back here,
                    // such as the vault URL. No status is set, so every reply goes out as 200.
                    var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, answer(context.Request.Url.AbsolutePath, context.Request.Headers["SOAPACTION"], body, port)));
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            // The job makes blocking calls, so it runs on a pool thread while the serving task
            // answers them.
            await Task.Run(() => job(port));
            // Throws TimeoutException if the serving loop has not answered count requests within
            // 20 seconds.
            await serve.WaitAsync(TimeSpan.FromSeconds(20));
            return received;
        }

        [Fact]
        public async Task AttachPhysicalFile_ApplyPostsAmlAndFileToDefaultVault()
        {
            // A unique temporary file, removed in finally whatever the outcome.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "converted content");
            Item result = null;
            string fileId = null;
            try
            {
                // Dispatch order: ValidateUser gets the login reply. A body naming type User gets
                // a user with default_vault V1. ApplyItem gets vault V1 with a vault_url on this
                // listener. Anything else gets File F1, which here is the upload. Both quote
                // styles are accepted when matching User.
                var received = await Serve(4, (url, action, body, port) =>
                    action == "ValidateUser" ? LoginReply
                    : body.Contains("type='User'") || body.Contains("type=\"User\"") ? "<Result><Item type=\"User\" id=\"U1\"><default_vault>V1</default_vault></Item></Result>"
                    : action == "ApplyItem" ? $"<Result><Item type=\"Vault\" id=\"V1\"><vault_url>http://127.0.0.1:{port}/vault/VaultServer.aspx</vault_url></Item></Result>"
                    : "<Result><Item type=\"File\" id=\"F1\"/></Result>",
                    port =>
                    {
                        var connection = new HttpServerConnection($"http://127.0.0.1:{port}/", "Main", "admin", "secret", null, null);
                        connection.Login();
                        var file = new Innovator(connection).newItem("File", "add");
                        file.setProperty("filename", "out.txt");
                        file.attachPhysicalFile(path);
                        // The id is read before apply, so the test can look for it in the upload
                        // body.
                        fileId = file.getID();
                        result = file.apply();
                    });

                // The fourth request, at index 3, comes after the login, user and vault lookups,
                // and is the upload sent to the vault URL.
                var upload = received[3];
                Assert.Equal("/vault/VaultServer.aspx", upload.Path);
                Assert.Equal("ApplyAML", upload.Action);
                // The body is multipart: an XMLdata part carries the AML, and a part named after
                // the file id carries the file contents.
                Assert.Contains("name=XMLdata", upload.Body);
                // The new File item is sent with isNew and isTemp set, under the id read before
                // apply.
                Assert.Contains("<AML><Item isNew=\"1\" isTemp=\"1\" type=\"File\" action=\"add\" id=\"" + fileId + "\"><filename>out.txt</filename>", upload.Body);
                Assert.Contains("name=" + fileId + "; filename=", upload.Body);
                Assert.Contains("converted content", upload.Body);
                Assert.Equal("F1", result.getID());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task SessionContext_ReadsLoginReplyAndConvertsInItsZoneAndLocale()
        {
            I18NSessionContext context = null;
            // One request only, the login, whose reply fills the session context.
            await Serve(1, (url, action, body, port) => LoginReply, port =>
            {
                var connection = new HttpServerConnection($"http://127.0.0.1:{port}/", "Main", "admin", "secret", null, null);
                connection.Login();
                context = new Innovator(connection).getI18NSessionContext();
            });

            Assert.Equal("Eastern Standard Time", context.GetTimeZone());
            // In a winter month Eastern Standard Time is five hours behind UTC, so 10:00 becomes
            // 15:00.
            Assert.Equal("2024-01-15T15:00:00", context.ConvertNeutralToUtcDateTime("2024-01-15T10:00:00", "yyyy-MM-ddTHH:mm:ss"));
            // In summer daylight time applies, four hours behind UTC, so 14:00 UTC becomes 10:00.
            Assert.Equal("2024-07-15T10:00:00", context.ConvertUtcDateTimeToNeutral("2024-07-15T14:00:00", "yyyy-MM-ddTHH:mm:ss"));
            // The de-DE locale uses a decimal comma, so 1234.5 is shown as 1234,5.
            Assert.Equal("1234,5", context.ConvertFromNeutral("1234.5", "decimal", null));
            // A date value uses the de-DE short date format, with day, month and year separated by
            // dots and no time.
            Assert.Equal("15.01.2024", context.ConvertFromNeutral("2024-01-15T10:00:00", "date", null));
            // A value that does not parse as a date is returned unchanged rather than throwing.
            Assert.Equal("not a date", context.ConvertFromNeutral("not a date", "date", null));
        }
    }
}

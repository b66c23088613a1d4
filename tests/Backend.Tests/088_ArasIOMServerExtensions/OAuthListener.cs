/*
 * Test HTTP server on a free loopback port. The constructor picks the port, starts HttpListener
 * and launches ServeAsync in the background. ServeAsync records each request and then answers it
 * through the supplied function. Tests read Requests and Hits after their calls return, and
 * Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Tests.ArasIOMServerExtensions
{
    /// <summary>
    /// A listener on 127.0.0.1 for a test: every request is recorded (path, headers, body) and
    /// answered by the test's function with a status and a body.
    /// </summary>
    internal sealed class OAuthListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Receives the request and its body, which has already been read to a string, because the
        /// input stream can be read only once.
        /// </summary>
        private readonly Func<HttpListenerRequest, string, (int Status, string Body)> _answer;

        internal OAuthListener(Func<HttpListenerRequest, string, (int Status, string Body)> answer)
        {
            _answer = answer;
            // Binding to port 0 makes the OS choose a free port. The probe is stopped so
            // HttpListener can register the same port.
            using (var probe = new TcpListener(IPAddress.Loopback, 0))
            {
                probe.Start();
                // The trailing slash is required, because HttpListener rejects prefixes that do
                // not end in '/'.
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
            }
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The serving task is not awaited. It runs until the listener is closed.
            _ = Task.Run(ServeAsync);
        }

        internal string Url { get; }

        /// <summary>
        /// A ConcurrentQueue, because the serving task enqueues while the test thread may
        /// enumerate. Entries keep arrival order.
        /// </summary>
        internal ConcurrentQueue<(string Path, WebHeaderCollection Headers, string Body)> Requests { get; } = new();

        /// <summary>
        /// Counts recorded requests whose path equals the argument exactly, using ordinal string
        /// equality.
        /// </summary>
        internal int Hits(string path)
        {
            int count = 0;
            foreach (var request in Requests)
            {
                count += request.Path == path ? 1 : 0;
            }
            return count;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws, and the catch ends the
                // loop quietly.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The request is recorded before it is answered, so it counts even if _answer
                // throws.
                Requests.Enqueue((context.Request.Url.AbsolutePath, (WebHeaderCollection)context.Request.Headers, body));
                var (status, reply) = _answer(context.Request, body);
                context.Response.StatusCode = status;
                // A null reply is sent as an empty body.
                var bytes = Encoding.UTF8.GetBytes(reply ?? string.Empty);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Requests are answered one at a time in this loop, so concurrent client calls are
                // served in sequence.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}

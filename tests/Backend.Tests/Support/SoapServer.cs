using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Backend.Tests.Support;

/// <summary>
/// A listener on 127.0.0.1 that plays the server's SOAP endpoint for a test: each request is
/// recorded and answered by the test's function with the body of a SOAP envelope.
/// </summary>
public sealed class SoapServer : IDisposable
{
    private const string Envelope = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>{0}</SOAP-ENV:Body></SOAP-ENV:Envelope>";
    private readonly HttpListener _listener = new();
    private readonly Func<string, XmlDocument, string> _answer;

    public SoapServer(Func<string, XmlDocument, string> answer)
    {
        _answer = answer;
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
        }
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string Url { get; }

    /// <summary>The SOAP action (or the last segment of the path) and the XML body of each request, in the order they came.</summary>
    public ConcurrentQueue<(string Action, XmlDocument Body)> Requests { get; } = new();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            var text = new StreamReader(context.Request.InputStream).ReadToEnd();
            var body = new XmlDocument();
            if (text.StartsWith('<'))
            {
                body.LoadXml(text);
            }
            // A request beside the SOAP endpoint (Licensing.asmx/ConsumeLicense, a form) is named by its path.
            var action = context.Request.Headers["SOAPACTION"] ?? context.Request.Url.Segments[^1];
            Requests.Enqueue((action, body));
            var reply = _answer(action, body);
            context.Response.StatusCode = reply.Contains("Fault>") ? 500 : 200;
            var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, reply));
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

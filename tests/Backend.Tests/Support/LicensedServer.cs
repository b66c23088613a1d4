using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Tests.Support;

/// <summary>One server behind a passing framework licence, shared by a test class's tests (an xunit class fixture).</summary>
public sealed class LicensedServer : IDisposable
{
    public InnovatorServerHost Server { get; } = new InnovatorServerHost(InnovatorServerHost.PassFrameworkLicence);

    /// <summary>Sends a request to a route of the server as the administrator's client does: its user token and the database Backend.</summary>
    public async Task<(int Status, string Body)> SendAsync(HttpMethod method, string path, string body = null, string mediaType = "text/xml", string soapAction = null)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body != null)
        {
            request.Content = new StringContent(body, Encoding.UTF8, mediaType);
        }
        request.Headers.Add("AUTHUSERTOKEN", Server.CreateToken("Backend"));
        request.Headers.Add("DATABASE", "Backend");
        if (soapAction != null)
        {
            request.Headers.Add("SOAPACTION", soapAction);
        }
        using var response = await Server.Client.SendAsync(request);
        return ((int)response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    public void Dispose() => Server.Dispose();
}

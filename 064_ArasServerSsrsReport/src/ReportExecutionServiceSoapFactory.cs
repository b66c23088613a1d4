using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Aras.Server.SsrsReport;

/// <summary>
/// ReportExecutionServiceSoap factory.
/// This class is needed for tests.
/// </summary>
internal class ReportExecutionServiceSoapFactory : IReportExecutionServiceSoapFactory
{
    /// <summary>
    /// Create ReportExecutionServiceSoap instance
    /// </summary>
    /// <param name="uriString">Uri string</param>
    /// <param name="credential">Network credential</param>
    /// <returns>Instance of ReportExecutionServiceSoap</returns>
    public ReportExecutionServiceSoap CreateReportExecutionServiceSoap(string uriString, NetworkCredential credential)
    {
        // An empty address throws the same ArgumentNullException as a null one, so callers get one
        // error type for both.
        if (string.IsNullOrEmpty(uriString))
        {
            throw new ArgumentNullException(nameof(uriString));
        }

        if (credential == null)
        {
            throw new ArgumentNullException(nameof(credential));
        }

        // Create an instance of the BasicHttpBinding and an EndpointAddress for the web service
        BasicHttpSecurityMode securityMode = new Uri(uriString).Scheme == Uri.UriSchemeHttps
            ? BasicHttpSecurityMode.Transport
            : BasicHttpSecurityMode.TransportCredentialOnly;
        // Plain http cannot use Transport mode, so it falls back to TransportCredentialOnly; NTLM
        // credentials are then sent without TLS.
        Binding binding = new BasicHttpBinding(securityMode)
        {
            Security =
            {
                Transport =
                {
#pragma warning disable CA5398 // ClientCredentialType
                    ClientCredentialType = HttpClientCredentialType.Ntlm
#pragma warning restore CA5398
                }
            },
            MaxReceivedMessageSize = int.MaxValue
        };

        // The address string is used as given; no page name or trailing slash is appended here.
        EndpointAddress address = new(uriString);
        // Only Windows credentials are set, matching the NTLM client credential type on the
        // binding.
        ReportExecutionServiceSoap client = new ReportExecutionServiceSoapClient(binding, address)
        {
            ClientCredentials =
            {
                Windows =
                {
                    ClientCredential = credential
                }
            }
        };

        // The client is returned unopened; WCF opens it on the first call.
        return client;
    }
}

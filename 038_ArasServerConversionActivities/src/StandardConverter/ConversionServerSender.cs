/*
 * Sends a conversion task's item XML to a conversion server over a SOAP basic HTTP binding and
 * returns the per-file results. If the URL is https and the application request provider returns a
 * client certificate for it, both the binding and the client are set up for certificate
 * authentication. The caller's HTTP request property, which the authenticators fill in, is
 * attached to the outgoing call.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.ConversionFramework.Proxy;
using Aras.Net;

namespace Aras.Server.Conversion.Activities.StandardConverter
{
#pragma warning disable CA1812 // Класс является внутренним и не подлежит созданию экземпляров
    internal class ConversionServerSender : IConversionServerSender
    {
        public async Task<FileConversionResult[]> SendAsync(ConversionTask task, Uri conversionServerUrl, HttpRequestMessageProperty httpRequestMessageProperty)
        {
            // An https URL selects transport security and anything else selects none; a rule
            // Timeout of 5 gives a five-minute send timeout, and replies up to int.MaxValue bytes
            // are accepted.
            var basicHttpBinding = new BasicHttpBinding(conversionServerUrl.Scheme == Uri.UriSchemeHttps
                    ? BasicHttpSecurityMode.Transport
                    : BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(task.Rule.Timeout)
            };
            var clientCertificate = ApplicationRequestProvider.Instance.GetClientCertificate(conversionServerUrl);
            ConfigureClientCredentialType(basicHttpBinding, conversionServerUrl, clientCertificate);

            var client = new ConversionServiceClient(basicHttpBinding, new EndpointAddress(conversionServerUrl));
            try
            {
                SetClientCertificate(client, conversionServerUrl, clientCertificate);
                Task<FileConversionResult[]> result;
                // The scope makes the request property apply to the ConvertAsync call started
                // inside it; the returned task is awaited only after the scope is left.
                using (new OperationContextScope(client.InnerChannel))
                {
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpRequestMessageProperty;
                    string taskAML = ((ItemContext)task).Item.node.OuterXml;

                    result = client.ConvertAsync(taskAML);
                }

                return await result;
            }
            finally
            {
                // The client is disposed after the call completes or fails.
                if (client != null)
                    ((IDisposable)client).Dispose();
            }
        }

        private static void ConfigureClientCredentialType(BasicHttpBinding binding, Uri uri, System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
        {
            if (uri.Scheme == Uri.UriSchemeHttps && clientCertificate != null)
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
            }
        }

        private static void SetClientCertificate(ConversionServiceClient client, Uri uri, System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate)
        {
            if (uri.Scheme == Uri.UriSchemeHttps && clientCertificate != null)
            {
                client.ClientCredentials.ClientCertificate.Certificate = clientCertificate;
            }
        }
    }
}

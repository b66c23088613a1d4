/*
 * A WCF client whose Convert and ConvertAsync pass the task AML unchanged to a channel built from
 * the given binding and endpoint address, returning the conversion server's per-file results as
 * they come.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Aras.ConversionFramework.Converter;

namespace Aras.ConversionFramework.Proxy
{
    /// <summary>
    /// SOAP client of the conversion server's IConversionService.
    /// </summary>
    internal class ConversionServiceClient : ClientBase<IConversionService>, IConversionService
    {
        public ConversionServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public FileConversionResult[] Convert(string taskAML) => Channel.Convert(taskAML);

        public Task<FileConversionResult[]> ConvertAsync(string taskAML) => Channel.ConvertAsync(taskAML);
    }
}

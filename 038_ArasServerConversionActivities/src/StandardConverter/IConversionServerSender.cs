/*
 * Abstraction over sending a conversion task to a server URL with a prepared HTTP request property
 * and getting back the per-file conversion results.
 */
using System;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Models;

namespace Aras.Server.Conversion.Activities.StandardConverter
{
    internal interface IConversionServerSender
    {
        Task<FileConversionResult[]> SendAsync(ConversionTask task, Uri conversionServerUrl, HttpRequestMessageProperty httpRequestMessageProperty);
    }
}

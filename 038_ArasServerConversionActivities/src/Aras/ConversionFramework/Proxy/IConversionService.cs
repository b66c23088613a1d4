using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;
using Aras.ConversionFramework.Converter;

namespace Aras.ConversionFramework.Proxy
{
    [ServiceContract(Namespace = "http://schemas.example/Conversion", ConfigurationName = "Aras.ConversionFramework.Proxy.IConversionService")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    internal interface IConversionService
    {
        [OperationContract(
          Action = "http://schemas.example/Conversion/Convert",
          ReplyAction = "http://schemas.example/Conversion/ConvertResponse")]
        FileConversionResult[] Convert(string taskAML);

        [OperationContract(
          Action = "http://schemas.example/Conversion/Convert",
          ReplyAction = "http://schemas.example/Conversion/ConvertResponse")]
        Task<FileConversionResult[]> ConvertAsync(string taskAML);
    }
}

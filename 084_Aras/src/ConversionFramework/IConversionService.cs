using System.ServiceModel;

namespace Aras.ConversionFramework
{
    /// <summary>
    /// Runs one conversion task sent by the server: the SOAP contract its standard and legacy
    /// converters call (038's proxy).
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.example/Conversion")]
    internal interface IConversionService
    {
        /// <summary>
        /// Converts the files of the task given as AML. In non-blocking mode the task is queued
        /// and an empty collection is returned at once.
        /// </summary>
        [OperationContract(Action = "http://schemas.example/Conversion/Convert", ReplyAction = "http://schemas.example/Conversion/ConvertResponse")]
        FileConversionResultCollection Convert(string taskAML);
    }
}

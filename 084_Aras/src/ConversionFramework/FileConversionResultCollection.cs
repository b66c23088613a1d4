using Aras.ConversionFramework.Converter;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Aras.ConversionFramework
{
    /// <summary>
    /// Collection of result files.
    /// </summary>
    [CollectionDataContract(Namespace = "http://www.vendor.example/Conversion")]
    internal class FileConversionResultCollection : List<FileConversionResult>
    {
    }
}

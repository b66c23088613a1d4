using System.Runtime.Serialization;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Contains information about converted file.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/Conversion")]
    public class FileConversionResult
    {
        /// <summary>
        /// Pairs the id of an uploaded file with the kind reported for it by the converter.
        /// </summary>
        public FileConversionResult(string fileID, string kind)
        {
            FileID = fileID;
            Kind = kind;
        }

        /// <summary>
        /// Leaves both values null. They are filled through the setters.
        /// </summary>
        public FileConversionResult()
        {
        }

        /// <summary>
        /// Gets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        [DataMember]
        public string FileID { get; set; }

        /// <summary>
        /// Gets the kind.
        /// </summary>
        /// <value>
        /// The kind of the converted file.
        /// </value>
        [DataMember]
        public string Kind { get; set; }
    }
}

using Aras.ConversionFramework.Models;
using System;
using System.Xml;
namespace Aras.Server.Conversion.Models
{
    /// <summary>
    /// Conversion operation description
    /// It contains all input parameters that are needed for conversion
    /// </summary>
    public class ConversionOperationContext
    {
        /// <summary>
        /// Arguments are stored as given, with no null or format checks, and every property is
        /// get-only, so the context never changes after construction.
        /// </summary>
        public ConversionOperationContext(
          string login,
          string password,
          string database,
          Uri serverUrl,
          XmlDocument itemData,
          ConversionTask ctask,
          ConversionRequestParameters requestParameters)
        {
            // UserName comes from login and can differ from RequestParameters.UserName, because
            // nothing here makes the two agree.
            this.UserName = login;
            this.UserPassword = password;
            this.Database = database;
            this.ItemData = itemData;
            // The conversion server address is passed separately in RunConvertOperationAction, so
            // this Url only serves source file downloads.
            this.Url = serverUrl;
            this.Ctask = ctask;
            this.RequestParameters = requestParameters;
        }
        /// <summary>
        /// Gets a path used to build a source file download URL.
        /// </summary>
        public Uri Url { get; }
        /// <summary>
        /// Gets a user name used to download a source file.
        /// </summary>
        public string UserName { get; }
        /// <summary>
        /// Gets a user password used to download a source file.
        /// </summary>
        public string UserPassword { get; }
        /// <summary>
        /// Gets a Database name used to download a source file.
        /// </summary>
        public string Database { get; }
        /// <summary>
        /// Gets item which that triggered the conversion
        /// </summary>
        public XmlDocument ItemData { get; }
        /// <summary>
        /// Gets conversion task data which is generated before the conversion operation happens.
        /// </summary>
        public ConversionTask Ctask { get; }
        /// <summary>
        /// Payload with all parameters requied to make conversion
        /// </summary>
        public ConversionRequestParameters RequestParameters { get; }
    }
}

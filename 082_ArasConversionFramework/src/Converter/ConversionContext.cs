using Aras.IOM;
using Microsoft.Extensions.Logging;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Contains information about current conversion process.
    /// </summary>
    public class ConversionContext
    {
        /// <summary>
        /// Stores the values as given. None is validated, so any may be null.
        /// </summary>
        public ConversionContext(
            IServerConnection connection,
            IConversionTask conversionTask,
            ILogger logger,
            string conversionTempFolder)
        {
            Connection = connection;
            ConversionTask = conversionTask;
            Logger = logger;
            ConversionTempFolder = conversionTempFolder;
        }

        /// <summary>
        /// Gets the conversion task.
        /// </summary>
        /// <value>
        /// The conversion task.
        /// </value>
        public IConversionTask ConversionTask { get; }

        /// <summary>
        /// Gets the conversion temporary folder.
        /// </summary>
        /// <value>
        /// The temporary folder when a conversion take place.
        /// </value>
        public string ConversionTempFolder { get; }

        /// <summary>
        /// Gets the connection to the server.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        public IServerConnection Connection { get; }
        /// <summary>
        /// The logger supplied by the caller, for use by converters.
        /// </summary>
        public ILogger Logger { get; }
    }
}

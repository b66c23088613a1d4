namespace Aras.ConversionFramework
{
    /// <summary>
    /// Names of the named HTTP clients used by the service.
    /// </summary>
    internal class HttpClients
    {
        /// <summary>
        /// <see cref="System.Net.Http.HttpClient"/> used for KeepAlive requests
        /// </summary>
        internal const string KeepAliveHttpClient = "Aras.Conversion.Server.KeepAliveHttpClient";
    }
}

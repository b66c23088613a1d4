namespace Aras.IOM.ServerExtensions
{
    /// <summary>
    /// Settings bound through IOptions. The URL is the base of every created connection.
    /// </summary>
    internal class ServerConnectionConfiguration
    {
        /// <summary>
        /// The URL to the Innovator server
        /// </summary>
        public string InnovatorServerUrl
        {
            get; set;
        }
    }
}

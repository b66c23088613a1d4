namespace Aras.OAuth.Configuration.Options
{
    /// <summary>
    /// Represents an authorization server location.
    /// </summary>
    internal class ServerLocation
    {
        /// <summary>
        /// The authorization server's URL.
        /// </summary>
        public string Url { get; set; }
    }
}

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Settings shared by the server, client and token-validation configurations: the id of the
    /// OAuth server, which is also the token issuer and the assertion audience.
    /// </summary>
    internal abstract class BaseConfiguration
    {
        protected BaseConfiguration(string serverId)
        {
            ServerId = serverId;
        }

        internal string ServerId { get; }
    }
}

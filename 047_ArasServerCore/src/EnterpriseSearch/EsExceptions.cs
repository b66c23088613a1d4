namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// The cached search configuration and the request or database disagree.
    /// </summary>
    internal class InconsistentEsConfigException : InnovatorServerException
    {
        public InconsistentEsConfigException()
            : this("The enterprise search configuration is inconsistent.")
        {
        }

        public InconsistentEsConfigException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A discovery path that does not follow its grammar.
    /// </summary>
    internal class DiscoveryPathParsingException : InnovatorServerException
    {
        public DiscoveryPathParsingException(string message)
            : base(message)
        {
        }
    }
}

namespace Aras.Server.Vault {
    /// <summary>
    /// Applies the AML that a vault server sends and answers with the names of the added files.
    /// </summary>
    internal interface IVaultActionProcessor {
        void Process( System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, string action );
    }
}

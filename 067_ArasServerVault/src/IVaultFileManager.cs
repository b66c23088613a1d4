using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server.Vault {
    /// <summary>
    /// The vaults that hold a file, and its Located relationships.
    /// </summary>
    internal interface IVaultFileManager {
        string GetFileName( ItemTypeInfo fileItemTypeInfo, string fileId );

        List<VaultInfo> GetAllFileVaults( string fileId, bool nonStaleOnly );

        VaultInfo GetNonStaleVault( string fileId, System.Xml.XmlDocument outDom );

        string GetPreferableVaultForFile( string fileId, System.Xml.XmlDocument outDom );

        VaultInfo FixFileLocated( System.Xml.XmlElement item );
    }
}

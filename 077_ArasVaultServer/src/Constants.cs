/*
 * Holds the SOAP action names and HTTP header or parameter names the Vault server compares
 * requests against, kept as constants so every handler matches the same exact strings.
 */
namespace Aras.Vault.Server
{
    internal sealed class SoapActions
    {
        internal const string ApplyAML = "ApplyAML";
        internal const string ApplyItem = "ApplyItem";
        internal const string BeginTransaction = "BeginTransaction";
        internal const string CommitTransaction = "CommitTransaction";
        internal const string GetReplicatedFile = "GetReplicatedFile";
        internal const string RollbackTransaction = "RollbackTransaction";
        internal const string Logoff = "Logoff";
    }

    internal class VaultHeaders
    {
        public const string DbNameHeader = "DATABASE";
        public const string DbNameParam = "dbName";
        public const string SoapActionHeader = "SOAPAction";
        public const string UserToken = "AUTHUSERTOKEN";
        public const string VaultIdHeader = "VAULTID";
        public const string LikeValidateUser = "LIKEVALIDATEUSER";
    }
}

namespace Aras.Cryptography
{
    /// <summary>
    /// Decrypts configuration values written by the config encryption; values that are not
    /// encrypted pass through unchanged. Decryption keys live in the Windows key store only.
    /// </summary>
    internal class ConfigDecryptor : IConfigDecryptor
    {
        public string Decrypt(string value) => System.OperatingSystem.IsWindows() ? ConfigDecryption.Decrypt(value) : value;
    }
}

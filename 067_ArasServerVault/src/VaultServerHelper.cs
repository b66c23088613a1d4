using System;
using System.Linq;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.AspNetCore.WebUtilities;

namespace Aras.Server.Vault;

/// <summary>
/// Checks the VAULTTOKEN a vault server sends: 16 bytes, then a Guid, then the 8-byte time the
/// vault server XORed that Guid with to make the first 16 bytes.
/// </summary>
internal class VaultServerHelper : IVaultServerHelper
{
    private readonly IErrorLookup _errorLookup;
    private string _vaultToken;

    public VaultServerHelper(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public void EnsureAndSaveVaultToken(string token)
    {
        if (!IsVaultToken(token))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("VaultTokenIsNotValid"));
        }

        _vaultToken = token;
    }

    private static bool IsVaultToken(string token)
    {
        byte[] bytes;
        try
        {
            bytes = WebEncoders.Base64UrlDecode(token ?? string.Empty);
        }
        catch (FormatException)
        {
            return false;
        }

        if (bytes.Length <= 32)
        {
            return false;
        }

        byte[] pattern = bytes.Skip(32).ToArray();
        return Enumerable.Range(0, 16).All(i => bytes[i] == (byte)(bytes[16 + i] ^ pattern[i % pattern.Length]));
    }
}

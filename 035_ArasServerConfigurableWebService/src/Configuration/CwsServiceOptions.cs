/*
 * Options bound from configuration; VaultAdminName falls back to the constant when configuration
 * leaves it unset.
 */
using Microsoft.Extensions.Options;

namespace Aras.Server.ConfigurableWebServices.Configuration;

internal class CwsServiceOptions
{
    private const string _vaultAdminName = "vadmin";
    public string VaultAdminName { get; set; } = _vaultAdminName;
}

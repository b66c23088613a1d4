/*
 * Contract for checking a domain and user pair; the implementation signals rejection by throwing.
 */
namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal interface IDomainUserValidator
{
    void Validate(string domainName, string userName);
}

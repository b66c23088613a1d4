/*
 * Holds the domain and user parts produced by the account name parser.
 */
namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class ParsingResult
{
    internal string DomainName { get; set; }

    internal string UserName { get; set; }
}

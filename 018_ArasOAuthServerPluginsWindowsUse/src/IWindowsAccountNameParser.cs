/*
 * Contract for splitting a Windows account name into its domain and user parts.
 */
namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal interface IWindowsAccountNameParser
{
    ParsingResult Parse(string accountName);
}

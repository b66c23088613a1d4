using System;
using System.Globalization;

namespace Aras.OAuth.Server.Plugins.WindowsUserByNameClaimMapper;

internal class WindowsAccountNameParser : IWindowsAccountNameParser
{
    public ParsingResult Parse(string accountName)
    {
        string domainName = null;
        string userName;

        var accountNameArray = accountName.Split('\\');

        // Exactly one backslash is required: "a\b\c" gives three parts and "user" gives one, and
        // both are rejected.
        if (accountNameArray.Length != 2)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Invalid format of account name '{0}'.", accountName));
        }

        domainName = accountNameArray[0];
        userName = accountNameArray[1];

        // Whitespace-only parts count as empty, so " \bob" is rejected.
        if (string.IsNullOrWhiteSpace(domainName))
        {
            throw new InvalidOperationException("Domain name is empty.");
        }

        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new InvalidOperationException("User name is empty.");
        }

        return new ParsingResult()
        {
            DomainName = domainName,
            UserName = userName
        };
    }
}

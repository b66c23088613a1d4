/*
 * Checks the T-SQL text generated for secured and token-protected inline table functions,
 * comparing CRLF line breaks and tab indents exactly.
 */
using Aras.Server.Core;
using Aras.Server.Core.AccessControl;
using Xunit;

namespace Backend.Tests.ArasServerCore.AccessControl;

public class AccessControlSqlTests
{
    [Fact]
    public void SecuredFunctionWrapsBodyUnderSafeUpperCasedName()
    {
        // The name "my]items" comes out as [MY]]ITEMS]: upper-cased, with the closing bracket
        // doubled as T-SQL bracket quoting requires.
        string sql = new SecuredFunction("my]items", "SELECT 1").ToSql();

        Assert.StartsWith("FUNCTION [secured].[MY]]ITEMS]\r\n(\r\n\t@type VARCHAR(32),\r\n\t@identity_list VARCHAR(MAX),", sql);
        Assert.Contains("\t@env_attrs XML\r\n)\r\nRETURNS TABLE", sql);
        Assert.EndsWith("RETURN\r\n(\r\n\tSELECT 1\r\n)", sql);
    }

    [Fact]
    public void TokenProtectedFunctionReadsSameTableOnlyWithProtectionToken()
    {
        // For "part", the function reads [innovator].[PART]. ISNULL turns a null token into an
        // empty string before it is compared with the protection token.
        string sql = new TokenProtectedFunction("part").ToSqlNotation();

        Assert.Equal(
            "FUNCTION [tokenprotected].[PART]\r\n(\r\n\t@accessToken CHAR(32)\r\n)\r\nRETURNS TABLE\r\nAS\r\nRETURN\r\n(\r\n\t"
            + "SELECT *\r\nFROM [innovator].[PART]\r\nWHERE ISNULL(@accessToken, '') = [protected].[getProtectionToken]()\r\n)",
            sql);
    }
}

/*
 * Checks that SqlQueryHelper escapes string literals by doubling quotes and brackets object names
 * with closing brackets doubled.
 */
using Aras.Server.Core.DBClasses;
using Xunit;

namespace Backend.Tests.ArasServerCore;

public class SqlQueryHelperTests
{
    [Fact]
    public void EscapeStringDoublesSingleQuotesAndPassesNull()
    {
        // Each ' becomes '' and null passes through as null.
        Assert.Equal("O''Brien''s", SqlQueryHelper.EscapeString("O'Brien's"));
        Assert.Null(SqlQueryHelper.EscapeString(null));
    }

    [Fact]
    public void DbObjectNamesAreBracketedWithClosingBracketsDoubled()
    {
        // A ] inside the name becomes ]] so it cannot close the bracket early.
        Assert.Equal("[a]]b]", SqlQueryHelper.EncloseInSquareBrackets("a]b"));
        // Schema and name are bracketed separately and joined with a dot; the dot inside the name
        // stays inside its brackets.
        Assert.Equal("[protected].[get.Token]]]", SqlQueryHelper.GetSafeDbObjNameWithSchemaName("protected", "get.Token]"));
        // GetSafeDbObjectName also upper-cases, so "my]func" becomes "[MY]]FUNC]".
        Assert.Equal("[MY]]FUNC]", SqlQueryHelper.GetSafeDbObjectName("my]func"));
        Assert.Equal("[]", SqlQueryHelper.GetSafeDbObjectName(null));
    }
}

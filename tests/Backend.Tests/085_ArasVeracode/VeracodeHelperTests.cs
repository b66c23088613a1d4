/*
 * Checks that SanitizeString removes raw CR and LF and their percent-encoded forms in either
 * letter case before XML-escaping the rest, and that null and empty input come back unchanged.
 */
using Aras.Veracode;
using Xunit;

namespace Backend.Tests.Veracode;

public class VeracodeHelperTests
{
    [Fact]
    public void SanitizeStringDropsRawAndEncodedLineBreaksThenEscapesXml()
    {
        Assert.Equal("abcdef&lt;g&amp;&quot;", "a\r\nb%0Dc%0ad%0Ae%0df<g&\"".SanitizeString());
    }

    [Fact]
    public void NullAndEmptyInputPassThrough()
    {
        Assert.Null(VeracodeHelper.SanitizeString(null));
        Assert.Null(((string)null).RemoveCrLf());
        Assert.Equal(string.Empty, string.Empty.SanitizeString());
    }
}

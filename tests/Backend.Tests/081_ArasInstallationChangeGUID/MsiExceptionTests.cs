/*
 * Checks that MsiException turns a return-code value, including a raw number cast to the enum,
 * into its message text, and that ToString returns only that message.
 */
using Aras.Installation.ChangeGUID;
using Xunit;

namespace Backend.Tests.InstallationChangeGUID
{
    public class MsiExceptionTests
    {
        [Fact]
        public void ReturnCode_BecomesReadableMessage_AndToStringShowsOnlyIt()
        {
            var ex = new MsiException(MsiException.ReturnUintError.ErrorBadQuerySyntax);

            Assert.Equal("An invalid SQL query string was passed to the function.", ex.Message);
            Assert.Equal(ex.Message, ex.ToString());
            Assert.Equal("The function failed.", new MsiException((MsiException.ReturnUintError)1627u).Message);
        }
    }
}

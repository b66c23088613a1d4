/*
 * Contract whose single Get method returns a user token string.
 */
namespace Aras.PDFTron
{
    internal interface IUserTokenProvider
    {
        string Get();
    }
}

/*
 * Supplies the base URL of the Innovator server as a string.
 */
namespace Aras.Client
{
    internal interface IInnovatorServerUrlProvider
    {
        string GetInnovatorServerBaseUrl();
    }
}

using System.Net;

namespace Aras.Net
{
    /// <summary>
    /// Gives the cookie container that the requests built with it share.
    /// </summary>
    public interface ICookieContainerProvider
    {
        CookieContainer GetCookieContainer();
    }
}

using System.Net;

namespace Aras.Net
{
    public static class CookieContainerProviderFactory
    {
        /// <summary>
        /// A provider with a container of its own: the requests built with the same provider share
        /// their cookies (a server session), those of other providers do not.
        /// </summary>
        public static ICookieContainerProvider GetPerInstanceCookieContainerProvider()
        {
            return new PerInstanceCookieContainerProvider();
        }

        private sealed class PerInstanceCookieContainerProvider : ICookieContainerProvider
        {
            private readonly CookieContainer _cookieContainer = new CookieContainer();

            public CookieContainer GetCookieContainer()
            {
                return _cookieContainer;
            }
        }
    }
}

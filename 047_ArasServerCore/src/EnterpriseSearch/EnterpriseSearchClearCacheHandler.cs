/*
 * Implements the internal method interface with an empty Main, so calling it does nothing.
 */
using System.Xml;

namespace Aras.Server.Core.EnterpriseSearch
{
    internal class EnterpriseSearchClearCacheHandler : IInternalMethod
    {
        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
        }
    }
}

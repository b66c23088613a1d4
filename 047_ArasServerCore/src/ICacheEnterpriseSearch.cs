/*
 * Exposes cached enterprise search data: the crawler list and the indexed configurations.
 */
using Aras.Server.Core.EnterpriseSearch;

namespace Aras.Server.Core
{
    internal interface ICacheEnterpriseSearch
    {
        CrawlerInfoList GetCrawlerInfoList();
        IndexedConfigurationList GetIndexedConfigurations();
    }
}

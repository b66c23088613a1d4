// Stand-ins for the maker's product-update check and usage-statistics services, which are not
// rebuilt (they report to the maker's own servers): they offer no update and collect nothing, so
// the client's main window gets empty Result elements for both.
using System.Xml;
using Aras.Server.Core.Statistics;

namespace Aras.Server.Core;

public sealed class VersionConfig : IVersionConfig
{
    public void GetCheckUpdateInfo(XmlDocument updateInfoDoc)
    {
        updateInfoDoc.LoadXml("<Result/>");
    }
}

public sealed class StatisticsManager : IStatisticsManager
{
    public XmlDocument GetOrCollectStatistics()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<Result/>");
        return doc;
    }
}

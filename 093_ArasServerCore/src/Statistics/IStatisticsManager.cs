using System.Xml;

namespace Aras.Server.Core.Statistics
{
	/// <summary>The server's usage statistics, collected on first request.</summary>
	public interface IStatisticsManager
	{
		XmlDocument GetOrCollectStatistics();
	}
}

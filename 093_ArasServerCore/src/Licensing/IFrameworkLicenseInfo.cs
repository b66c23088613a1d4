using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// The state of the product licence, as the License.aspx page answers it.
	/// </summary>
	public interface IFrameworkLicenseInfo
	{
		/// <summary>Writes the licence state for the request item into the response document.</summary>
		void GetLicenseInfo(XmlElement requestItem, XmlDocument outDom);
	}
}

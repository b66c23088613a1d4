using System.Xml;

namespace Aras.Server.Core.MethodInvocation
{
	/// <summary>
	/// Reads method-config.xml: the referenced assemblies, the supported method types and the
	/// source templates that server methods are compiled in.
	/// </summary>
	public interface IMethodConfigReader
	{
		XmlDocument GetMethodConfig();
	}
}

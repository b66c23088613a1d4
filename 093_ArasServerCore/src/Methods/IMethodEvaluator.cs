using System.Xml;
using Aras.IOME;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Runs stored server methods (Method items): compiles a method's code once and calls it with the
	/// request document, writing its answer or fault to outDom.
	/// </summary>
	public interface IMethodEvaluator
	{
		ICacheMethod CacheMethod { get; }

		/// <summary>False when outDom holds a fault afterwards.</summary>
		bool ExecuteMethod(CacheMethodInfo method, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData, object eventData, CheckPermissionsMode permissionsMode = default);

		void ExecuteMethodById(string methodId, XmlDocument inDom, XmlDocument outDom, EventSpecificData eventSpecificData = EventSpecificData.None, object eventData = null);

		/// <summary>False, with a fault in outDom, when no method has that name or the method fails.</summary>
		bool ExecuteMethodByName(IErrorLookup errorLookup, XmlDocument inDom, XmlDocument outDom, string methodName);
	}
}

/*
 * Looks up template elements, dialect support elements and referenced assembly names in the method
 * configuration. It asks the reader for the document on every call, and the reader may serve it
 * from a cache.
 */
using System.Xml;
using Aras.Server.Core.MethodInvocation;

namespace Aras.Server.MethodEvaluation.MethodConfig
{
    internal class MethodConfigAccessor : IMethodConfigAccessor
    {
        private readonly IMethodConfigReader _methodConfigReader;

        public MethodConfigAccessor(IMethodConfigReader methodConfigReader)
        {
            this._methodConfigReader = methodConfigReader;
        }

        private XmlDocument Config => this._methodConfigReader.GetMethodConfig();

        public XmlElement GetTemplateNode(string name)
        {
            var xpath = "/MethodConfig/Template[@name='" + name + "']";
            // SelectSingleNode returns the first match in document order or null, and the cast
            // passes null through, so an unknown name yields null.
            return (XmlElement)this.Config.SelectSingleNode(xpath);
        }

        public XmlElement GetSupportNode(string name) => (XmlElement)this.Config.SelectSingleNode(MethodSupportPath(name));

        /// <summary>
        /// This yields an empty list, not null, when no name elements exist.
        /// </summary>
        public XmlNodeList GetReferences() => this.Config.SelectNodes(@"/MethodConfig/ReferencedAssemblies/name");

        private static string MethodSupportPath(string name) => "/MethodConfig/Support[@dialect='" + name + "']";
    }
}

/*
 * Reads the method configuration file, at the path given by IMethodConfigSettings, into a new
 * XmlDocument on every call. It keeps no cache of its own.
 */
using System.IO;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.MethodInvocation;

namespace Aras.Server.MethodEvaluation.MethodConfig
{
    internal class MethodConfigFileReader : IMethodConfigReader
    {
        private readonly IMethodConfigSettings _methodConfigSettings;

        public MethodConfigFileReader(IMethodConfigSettings methodConfigSettings)
        {
            this._methodConfigSettings = methodConfigSettings;
        }

        public XmlDocument GetMethodConfig()
        {
            var configPath = this._methodConfigSettings.GetMethodConfigName();
            var document = BaseXml.CreateNewXMLDocument();
            // FileMode.Open throws if the file is missing. The using block closes the stream even
            // when Load fails on malformed XML.
            using (var stream = new FileStream(configPath, FileMode.Open, FileAccess.Read))
            {
                document.Load(stream);
            }

            return document;
        }
    }
}

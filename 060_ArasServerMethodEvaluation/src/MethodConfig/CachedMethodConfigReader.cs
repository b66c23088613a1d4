/*
 * Returns the method configuration XML. It reads the XML through another IMethodConfigReader only
 * when the evaluator cache holds no document under the METHOD_CONFIG key. The public constructor
 * pairs it with a MethodConfigFileReader, while the internal constructor lets any reader be
 * supplied.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.MethodEvaluation.MethodConfig
{
    internal class CachedMethodConfigReader : IMethodConfigReader
    {
        private const string Key = "METHOD_CONFIG";

        private readonly IMethodConfigReader _provider;
        private readonly IServerEnvironment _serverEnvironment;
        private readonly IMethodConfigSettings _settings;

        public CachedMethodConfigReader(IServerEnvironment serverEnvironment, IMethodConfigSettings settings)
            : this(serverEnvironment, new MethodConfigFileReader(settings), settings)
        { }

        internal CachedMethodConfigReader(IServerEnvironment serverEnvironment, IMethodConfigReader provider, IMethodConfigSettings settings)
        {
            this._provider = provider;
            this._serverEnvironment = serverEnvironment;
            this._settings = settings;
        }

        public XmlDocument GetMethodConfig()
        {
            var cached = MethodEvaluatorCacheHelper.Get<XmlDocument>(Key);
            // On a cache hit the cached document is returned without consulting the
            // MethodCacheConfig parameter.
            if (cached != null)
            {
                return cached;
            }

            var document = this._provider.GetMethodConfig();

            // The comparison is ordinal and case-sensitive, and the default argument is 'true'.
            // Only the exact text 'true' stores the document; values such as 'True' or '1' leave
            // every call reading through the provider.
            if (string.Equals(Conversions.ToString(this._serverEnvironment.ServerConfig.GetOperatingParameter("MethodCacheConfig", @"true")), @"true", System.StringComparison.Ordinal))
            {
                MethodEvaluatorCacheHelper.Add(Key, document, this._settings.GetMethodConfigName());
            }

            return document;
        }
    }
}

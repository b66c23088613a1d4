/*
 * Collects client settings from three sources. The base class gets innovator.xml and
 * ServerConfig.xml, and the constructor reads InnovatorClient.config for the caching module, the
 * licensing module and two OAuth client sections. The ParseXmlConfig override adds the operating
 * parameters and the server base URL to the base parsing. The properties either forward to the
 * module objects or read operating parameters on each access, so they reflect the last parsed
 * document.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Aras.OAuth.Configuration;
using Aras.Web.Configuration;

namespace Aras.Client
{
    public class ClientConfig : ServerConfig, IClientConfig
    {
        #region Static Members
        /// <summary>
        /// Delegates to the base lookup under the key "CachedServerConfig", with CreateNewInstance
        /// as the factory. The result is cast, so whatever is stored under that key must be a
        /// ClientConfig.
        /// </summary>
        public static ClientConfig GetServerConfig()
        {
            return (ClientConfig)GetServerConfig("CachedServerConfig", CreateNewInstance);
        }

        /// <summary>
        /// The parameters are ignored; every call builds a fresh ClientConfig.
        /// </summary>
        private static ServerConfig CreateNewInstance(params object[] parameters)
        {
            return new ClientConfig();
        }
        #endregion

        #region Instance Members

        #region Fields

        private const string InnovatorClientConfigPath = "InnovatorClient.config";

        private readonly CachingModuleConfiguration _cachingModuleConfiguration;
        private readonly LicensingModuleConfiguration _licensingModuleConfiguration;
        private readonly ClientConfiguration _oauthClientConfiguration;
        private readonly ClientConfiguration _clientWebServerOauthConfiguration;

        private Hashtable _operatingParameters;

        #endregion

        #region Constructors

        internal ClientConfig()
            : base("innovator.xml", "ServerConfig.xml")
        {
            var configDocument = new XmlDocument();
            // The relative path is resolved against the process's current directory. A load
            // failure propagates unwrapped because it happens outside the try block.
            configDocument.Load(InnovatorClientConfigPath);

            var cachingModuleConfig = configDocument.SelectSingleNode("/configuration/cachingModule");
            var licensingModuleConfig = configDocument.SelectSingleNode("/configuration/licensingModule");

            // When a section is absent, SelectSingleNode returns null and each module object falls
            // back to its own defaults.
            _cachingModuleConfiguration = new CachingModuleConfiguration(cachingModuleConfig);
            _licensingModuleConfiguration = new LicensingModuleConfiguration(licensingModuleConfig);

            // Both readers read the same file under different section names. Any failure from
            // either is rethrown as ConfigurationErrorsException, with the original exception kept
            // as the inner exception.
            try
            {
                IConfigurationReader clientConfigurationReader = new ConfigurationReader(InnovatorClientConfigPath, "oauth");
                _oauthClientConfiguration = clientConfigurationReader.GetClientConfiguration();

                clientConfigurationReader =
                    new ConfigurationReader(InnovatorClientConfigPath, "oauth.clientserver");
                _clientWebServerOauthConfiguration = clientConfigurationReader.GetClientConfiguration();
            }
            catch (Exception e)
            {
                throw new ConfigurationErrorsException("Failed to install OAuth client for Client", e);
            }
        }

        #endregion

        #region Internal XmlNode EntryPoints
        public XmlDocument GetXmlConfig()
        {
            return GetXmlConfigInternal();
        }
        #endregion

        #region Xml Parsing

        protected override void ParseXmlConfig(XmlDocument xmlConfig)
        {
            // A null document leaves the previously parsed parameters and ServerBaseUrl unchanged.
            if (xmlConfig == null) return;

            // The base class parses first, then the operating-parameter table is rebuilt, then
            // ServerBaseUrl is set.
            base.ParseXmlConfig(xmlConfig);
            ParseOperatingParameters(xmlConfig);
            ParseServerSection(xmlConfig);
        }

        private void ParseOperatingParameters(XmlNode xmlConfig)
        {
            // A new table is created on each parse, so keys from an earlier document do not
            // survive a reload.
            _operatingParameters = new Hashtable();
            foreach (XmlElement param in xmlConfig.SelectNodes("/Innovator/operating_parameter"))
            {
                string key = param.GetAttribute("key");
                string type = param.GetAttribute("type");
                // Values stay strings unless the type is "int" or "lng". For example, key
                // "MaxRows" with type "int" and value "50" is stored as the int 50. A non-numeric
                // value throws FormatException and stops the parse.
                object value = param.GetAttribute("value");
                if (type == "int")
                {
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }
                else if (type == "lng")
                {
                    value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                }

                _operatingParameters[key] = value;
                // Each value is stored under both the original key and its upper-case form. A
                // later element with the same key overwrites the earlier one.
                _operatingParameters[key.ToUpperInvariant()] = value;
            }
        }

        private void ParseServerSection(XmlNode xmlConfig)
        {
            var serverNode = xmlConfig.SelectSingleNode("/Innovator/Server");
            // ServerBaseUrl is null when there is no Server element or the element has no BaseURL
            // attribute.
            ServerBaseUrl = serverNode != null ? serverNode.Attributes["BaseURL"]?.Value : null;
        }
        #endregion

        #region Properties

        public string ServerBaseUrl { get; private set; }

        public bool UseCachingModule
        {
            get { return _cachingModuleConfiguration.ModuleEnabled; }
        }

        public string SaltForCachedUrls
        {
            get
            {
                var filesRevision = _cachingModuleConfiguration.FilesRevision;
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                filesRevision = $"{filesRevision}_{assemblyVersion}";
                return filesRevision;
            }
        }

        public string ConfigFilePath
        {
            // Joins the base class's list of configuration paths with commas and no spaces.
            get { return string.Join(",", ConfigFilePathList); }
        }

        public string ActionNamespace
        {
            get { return _licensingModuleConfiguration.ActionNamespace; }
        }

        public string ServiceName
        {
            get { return _licensingModuleConfiguration.ServiceName; }
        }

        public string ServiceUrl
        {
            get { return _licensingModuleConfiguration.ServiceUrl; }
        }

        public string OAuthClientId
        {
            get { return _oauthClientConfiguration.Id; }
        }

        internal ClientConfiguration ClientServerOAuthConfiguration
        {
            get { return _clientWebServerOauthConfiguration; }
        }
        #endregion

        public bool NeedToGetTypeScriptMethodsFromFileSystem
        {
            get
            {
                // Any absent value, or any value other than "true" in some letter case, yields
                // false. The cast requires the stored parameter to be a string.
                return string.Equals(
                    "true",
                    (string)GetOperatingParameter("GetTypeScriptMethodsFromFS", "false"),
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool CachingIsDisabled
        {
            get
            {
                return string.Equals(
                    "true",
                    (string)GetOperatingParameter("DisableClientsCaching", "false"),
                    StringComparison.OrdinalIgnoreCase);
            }
        }

        public object GetOperatingParameter(string parameterName)
        {
            if (parameterName == null) throw new ArgumentNullException("parameterName");

            // Tries the exact key first, then the upper-case form. For example, "maxrows" misses
            // but "MAXROWS" hits. A Hashtable returns null for a key it does not contain.
            return _operatingParameters[parameterName] ?? _operatingParameters[parameterName.ToUpperInvariant()];
        }

        public object GetOperatingParameter(string parameterName, object defaultValue)
        {
            // The default is used only when both lookups return null.
            return GetOperatingParameter(parameterName) ?? defaultValue;
        }

        #endregion
    }
}

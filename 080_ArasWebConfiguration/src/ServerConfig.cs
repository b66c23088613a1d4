namespace Aras.Web.Configuration
{
	#region Using directives
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.IO;
	using System.Runtime.Caching;
	using System.Xml;
	#endregion

	/// <summary>
	/// Base class from which other configurations inherit to provide caching
	/// of the files containing configuration options.
	/// If any of the files change then the next call will
	/// mean that the configuration options will be recalculated by a call to
	/// the Load method.
	/// </summary>
	public class ServerConfig
	{
		#region Constants and fields

		#region Type alias declarations

		/// <summary>
		/// Delegate for method that will create new instance of upper level configuration class.
		/// </summary>
		/// <param name="parameters">List of parameters required for object construction.</param>
		/// <returns>New instance of upper level configuration class.</returns>
		protected delegate ServerConfig CreateNewInstanceRT(params object[] parameters);

		#endregion Type alias declarations

		/// <summary>
		/// Path of server config.
		/// </summary>
		internal string BasicConfigFilePath;

		#endregion Constants and fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerConfig"/> class.
		/// Called by a derived class.
		/// </summary>
		/// <param name="basicConfigFileName">Name of file containing information about list of files with configuration data.</param>
		/// <param name="configFileName">Name of file containing configuration data.</param>
		protected ServerConfig(string basicConfigFileName, string configFileName)
			: this(configFileName)
		{
			this.BasicConfigFilePath = GetAbsoluteConfigFilePath(basicConfigFileName);

			XmlDocument xmlConfig = ServerConfig.CreateXmlDocument();
			xmlConfig.Load(this.BasicConfigFilePath);
			// ConfigFilePath entries are looked for under the root element first. Only when none
			// are found are they looked for as the root itself.
			XmlNodeList pathNodes = xmlConfig.SelectNodes("*/ConfigFilePath");
			if (pathNodes == null || pathNodes.Count == 0)
			{
				pathNodes = xmlConfig.SelectNodes("ConfigFilePath");
			}

			foreach (XmlNode node in pathNodes)
			{
				// Entries without a value attribute, or with an empty one, are skipped.
				XmlNode valueNode = node.SelectSingleNode("@value[.!='']");
				if (valueNode != null)
				{
					string localFilePath = GetAbsoluteConfigFilePath(valueNode.InnerText);
					// Duplicates are ignored, including the main config file, which the chained
					// constructor has already added as the first entry.
					if (!this.ConfigFilePathList.Contains(localFilePath))
					{
						this.ConfigFilePathList.Add(localFilePath);
					}
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerConfig"/> class.
		/// Called by a derived class.
		/// </summary>
		/// <param name="configFileName">Name of file containing configuration data.</param>
		protected ServerConfig(string configFileName)
		{
			// This is local time, set when the instance is created, not when the cache entry is
			// added.
			this.CreationTime = DateTime.Now;
			this.ConfigFilePathList = new Collection<string>();
			this.ConfigFilePathList.Add(GetAbsoluteConfigFilePath(configFileName));
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Retreive the configuration information from files.
		/// </summary>
		/// <param name="cachedInstanceKey">Unique name of server configuration category.</param>
		/// <param name="createNewInstance">Callback for method that will create new instance of upper level configuration calss.</param>
		/// <returns>server configuration options.</returns>
		protected static ServerConfig GetServerConfig(
			string cachedInstanceKey,
			CreateNewInstanceRT createNewInstance)
		{
			return ServerConfig.GetServerConfig(cachedInstanceKey, createNewInstance, new object[0]);
		}

		/// <summary>
		/// Retreive the configuration information from files.
		/// </summary>
		/// <param name="cachedInstanceKey">Unique name of server configuration category.</param>
		/// <param name="createNewInstance">Callback for method that will create new instance of upper level configuration calss.</param>
		/// <param name="parameters">List of parameters required for upper level configuration object construction.</param>
		/// <returns>server configuration options.</returns>
		protected static ServerConfig GetServerConfig(
			string cachedInstanceKey,
			CreateNewInstanceRT createNewInstance,
			object[] parameters)
		{
			if (createNewInstance == null)
			{
				throw new ArgumentNullException("createNewInstance");
			}

			// Anything stored under this key must be a ServerConfig, or the cast throws.
			ServerConfig cachedServerConfig = (ServerConfig)MemoryCache.Default.Get(cachedInstanceKey);
			if (cachedServerConfig == null)
			{
				cachedServerConfig = createNewInstance(parameters);
				cachedServerConfig.ParseXmlConfig();

				// The file list is built after parsing, and only files that exist at this moment
				// are watched. The basic config file is always included.
				CacheItemPolicy policy = cachedServerConfig.GetCacheDependency();
				policy.Priority = CacheItemPriority.Default;
				// Add does not overwrite. If another caller stored this key first, that entry
				// stays and this instance is still returned.
				MemoryCache.Default.Add(cachedInstanceKey, cachedServerConfig, policy);

				// Every cache entry whose key starts with trackObjectName_ is dropped, in any
				// letter case, each time a config is rebuilt.
				ClearCacheTrackObjects();
			}

			return cachedServerConfig;
		}

		protected static void ClearCacheTrackObjects()
		{
			var cacheEnumerator = ((IEnumerable<KeyValuePair<string, object>>)MemoryCache.Default).GetEnumerator();

			while (cacheEnumerator.MoveNext())
			{
				var key = cacheEnumerator.Current.Key;
				if(key.StartsWith("trackObjectName_", StringComparison.OrdinalIgnoreCase))
				{
					MemoryCache.Default.Remove(key);
				}
			}
		}

		/// <summary>
		/// Creates an instance of the XmlDocument with a standard XXE-preventing behavior.
		/// </summary>
		/// <returns>An instance of the XmlDocument.</returns>
		internal static XmlDocument CreateXmlDocument()
		{
			// With no resolver, external entities and DTDs referenced by the files are not
			// fetched.
			return new XmlDocument() { XmlResolver = null };
		}

		/// <summary>
		/// Returns filepath to file containing configuration data.
		/// </summary>
		/// <returns>File path to file containing configuration data.</returns>
		public string GetBasicConfigFilePath()
		{
			return this.BasicConfigFilePath;
		}

		/// <summary>
		/// Returns absoute file path.
		/// </summary>
		/// <param name="configFileName">Name of config file.</param>
		/// <returns>Absolute file path.</returns>
		protected static string GetAbsoluteConfigFilePath(string configFileName)
		{
			string basePath = AppDomain.CurrentDomain.RelativeSearchPath;

			if (string.IsNullOrEmpty(basePath))
			{
				basePath = AppDomain.CurrentDomain.BaseDirectory;
				// When the base directory ends in bin plus a separator, its parent is used
				// instead; for example, C:\site\bin\ becomes C:\site.
				if (basePath.EndsWith("bin" + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
				{
					basePath = Path.GetFullPath(Path.Combine(basePath, ".."));
				}
			}
			else
			{
				// when call this from cache ChangeMonitor relative search path gives invalid path, tru to calculate it from basepath.
				// fix for INNOVATOR-11411
				basePath = Path.GetFullPath(Path.Combine(basePath, ".."));
			}

			return Path.Combine(basePath, configFileName);
		}

		/// <summary>
		/// Returns <see cref="CacheItemPolicy"/> that should be used with <see cref="MemoryCache"/>
		/// to cache information retreived from files.
		/// </summary>
		/// <returns>
		/// <see cref="CacheItemPolicy"/> that should be used with <see cref="MemoryCache"/>.
		/// </returns>
		protected virtual CacheItemPolicy GetCacheDependency()
		{
			var list = new List<string>()
				{
					Path.GetFullPath(this.BasicConfigFilePath)
				};

			foreach(string filePath in this.ConfigFilePathList)
			{
				if (File.Exists(filePath))
				{
					list.Add(Path.GetFullPath(filePath));
				}
			}

			var policy = new CacheItemPolicy();
			policy.ChangeMonitors.Add(new HostFileChangeMonitor(list));
			return policy;
		}

		/// <summary>
		/// Internal metod to merge differents config files into one XmlDocument.
		/// </summary>
		/// <returns>XmlDocument with merged configurations from other files.</returns>
		protected XmlDocument GetXmlConfigInternal()
		{
			XmlDocument result = CreateXmlDocument();

			if (this.ConfigFilePathList.Count == 0)
			{
				return result;
			}

			// Load masterConfig config
			bool isFirst = true;
			for (int i = 0; i < this.ConfigFilePathList.Count; i++)
			{
				if (File.Exists(this.ConfigFilePathList[i]))
				{
					// The first file that exists becomes the base document whole, even when that
					// is not the main config file. Files that do not exist are skipped without
					// error.
					if (isFirst)
					{
						result.Load(this.ConfigFilePathList[i]);
						isFirst = false;
					}
					else
					{
						XmlDocument config = CreateXmlDocument();
						config.Load(this.ConfigFilePathList[i]);
						// Later files only contribute direct children of a root element named
						// Innovator. Any other root, or deeper nodes, are ignored.
						XmlNodeList fromNodes = config.SelectNodes("Innovator/*");
						foreach (XmlNode fromNode in fromNodes)
						{
							XmlNodeList resultNodes = null;

							// operating_parameter and DB-Connection nodes are matched by their key
							// or id, so several of them can coexist. All other nodes are matched
							// by element name alone.
							if (fromNode.Name == "operating_parameter")
							{
								string fromAttribute = fromNode.Attributes["key"] != null ? fromNode.Attributes["key"].Value : string.Empty;

								if (string.IsNullOrEmpty(fromAttribute))
								{
									// skip empty operating_parameter nodes
									continue;
								}

								// The key is quoted through ToXPathLiteral so that a key
								// containing quotes still forms a valid expression and matches
								// exactly.
								resultNodes = result.SelectNodes("Innovator/operating_parameter[@key=" + ToXPathLiteral(fromAttribute) + "]");
							}
							else if (fromNode.Name == "DB-Connection")
							{
								string fromAttribute = fromNode.Attributes["id"] != null ? fromNode.Attributes["id"].Value : string.Empty;

								if (string.IsNullOrEmpty(fromAttribute))
								{
									continue;
								}

								resultNodes = result.SelectNodes("Innovator/DB-Connection[@id=" + ToXPathLiteral(fromAttribute) + "]");
							}
							else
							{
								resultNodes = result.SelectNodes("Innovator/" + fromNode.Name);
							}

							// A file's node replaces a match only when the merged document holds
							// at most one node with that name, key or id. If there are two or more
							// matches, the incoming node is dropped and the existing ones are
							// kept.
							if (resultNodes == null || resultNodes.Count <= 1)
							{
								if (resultNodes != null && resultNodes.Count > 0)
								{
									XmlNode resultNode = resultNodes.Item(0);
									resultNode.ParentNode.RemoveChild(resultNode);
								}

								XmlNode newNode = result.ImportNode(fromNode, true);
								// The node is imported first because a node from another
								// XmlDocument cannot be appended directly. The copy is appended at
								// the end of the root, so replaced nodes move after the untouched
								// ones.
								result.DocumentElement.AppendChild(newNode.Clone());
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Builds an XPath string literal for the given value.
		/// </summary>
		/// <param name="value">Value to quote.</param>
		/// <returns>XPath literal that matches the value exactly.</returns>
		private static string ToXPathLiteral(string value)
		{
			if (!value.Contains("'"))
			{
				return "'" + value + "'";
			}

			if (!value.Contains("\""))
			{
				return "\"" + value + "\"";
			}

			// XPath 1.0 literals cannot escape quotes, so each single quote becomes its own
			// double-quoted piece. For example, a'b"c gives concat('a', "'", 'b"c').
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}

		/// <summary>
		/// Parse xml representation of configuration file (or files).
		/// Every child class should implement this method with it's own
		/// configuration specific logic.
		/// </summary>
		protected virtual void ParseXmlConfig()
		{
			XmlDocument xmlConfig = this.GetXmlConfigInternal();
			this.ParseXmlConfig(xmlConfig);
		}

		/// <summary>
		/// Parse xml representation of configuration file (or files).
		/// Every child class should implement this method with it's own
		/// configuration specific logic.
		/// </summary>
		/// <param name="xmlConfig">XmlDocument with configurations.</param>
		protected virtual void ParseXmlConfig(XmlDocument xmlConfig)
		{
		}

		/// <summary>
		/// Returns creation time of server config.
		/// </summary>
		/// <returns>Server config creation time.</returns>
		public string GetCreationTime()
		{
			// Formatting with the invariant culture makes the text independent of the server's
			// locale.
			return this.CreationTime.ToString(CultureInfo.InvariantCulture);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Get list of pathes to files with configuration data.
		/// </summary>
		protected Collection<string> ConfigFilePathList { get; }

		/// <summary>
		/// Gets or sets time of last server configuration object creation.
		/// </summary>
		protected DateTime CreationTime { get; set; }

		#endregion Properties
	}
}

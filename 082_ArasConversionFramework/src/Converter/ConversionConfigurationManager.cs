/*
 * Keeps one process-wide converter Configuration, loaded from a file whose path is named in
 * ConversionServer.xml one directory above the application's search path. The private constructor
 * runs Load once when the static instance is built. Load reads that pointer file, opens the named
 * file as an exe configuration with short retries, and starts the file watchers. One watcher
 * covers the pointer file and one covers the named file, and both call OnConfigChanged, which
 * reloads under a lock. GetConverterConfiguration hands out whatever was loaded last.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Xml;

namespace Aras.ConversionFramework.Converter
{
    public class ConversionConfigurationManager : IDisposable
    {
        /// <summary>
        /// This instance is created during type initialization, so an exception thrown by Load at
        /// that point surfaces as a TypeInitializationException on first use.
        /// </summary>
        private static readonly ConversionConfigurationManager Instance = new ConversionConfigurationManager();

        /// <summary>
        /// Stays null until a pointer file with a non-empty path has been read, and is replaced
        /// whole on each successful reload.
        /// </summary>
        private Configuration _converterConfiguration;
        private FileSystemWatcher _basicConfigWatcher;
        private FileSystemWatcher _configWatcher;
        /// <summary>
        /// Stays empty until Load finds a path, and is compared with the previous value to decide
        /// whether the named-file watcher must be rebuilt.
        /// </summary>
        private string _configFilePath = String.Empty;
        /// <summary>
        /// Used only as a lock object, to serialize reloads triggered by either watcher.
        /// </summary>
        private readonly object _reloading = new object();

        public static ConversionConfigurationManager GetInstance()
        {
            return Instance;
        }

        private ConversionConfigurationManager()
        {
            Load();
        }

        private static string GetApplicationPhysicalPath()
        {
            var relativeSearchPath = AppDomain.CurrentDomain.RelativeSearchPath;
            if (String.IsNullOrEmpty(relativeSearchPath))
            {
                // Basically occurs in test case
                relativeSearchPath = AppDomain.CurrentDomain.BaseDirectory;
            }

            // Resolves one level up from the search path, e.g. C:\app\bin becomes C:\app, where
            // ConversionServer.xml is expected.
            return Path.GetFullPath(Path.Combine(relativeSearchPath, @".."));
        }

        private Configuration GetApplicationConfiguration()
        {
            var fileMap = new ExeConfigurationFileMap()
            {
                ExeConfigFilename = _configFilePath
            };

            Configuration configuration = null;
            // Each IOException failure sleeps 50 ms and uses one of five retries, so the sixth
            // such failure is rethrown after about 250 ms of waiting.
            int repeats = 5;
            while (configuration == null)
            {
                try
                {
                    // Only ConfigurationErrorsExceptions wrapping an IOException are retried, and
                    // any other failure propagates on the first attempt.
                    configuration = ConfigurationManager.OpenMappedExeConfiguration(
                        fileMap: fileMap,
                        userLevel: ConfigurationUserLevel.None);
                }
                catch (ConfigurationErrorsException ex) when (ex.InnerException is IOException) // Hack for the case when file is blocked during save
                {
                    if (repeats > 0)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(50));
                        repeats--;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return configuration;
        }

        private void Load()
        {
            var appPhysicalPath = GetApplicationPhysicalPath();
            var basicConfigPath = Path.Combine(appPhysicalPath, @"ConversionServer.xml");
            var configFile = new FileInfo(basicConfigPath);
            if (configFile.Exists)
            {
                var configDocument = new XmlDocument();
                // FileShare.ReadWrite lets the pointer file be read while another process still
                // holds it open for writing.
                using (var fileStream = new FileStream(configFile.FullName,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    configDocument.Load(fileStream);
                }
                // Selects the value attribute of a root ConfigFilePath element only when it is
                // non-empty, so a missing or empty value leaves the path and configuration
                // unchanged.
                var configPathNode = configDocument.SelectSingleNode(@"/ConfigFilePath/@value[.!='']");

                if (configPathNode != null)
                {
                    var oldConfigPath = _configFilePath;
                    _configFilePath = configPathNode.InnerText;
                    // Reopens the configuration on every Load, even when the path is unchanged, so
                    // edits to the named file take effect.
                    _converterConfiguration = GetApplicationConfiguration();
                    // Watchers are started on the first load that finds a path, or again when the
                    // path changed; otherwise the existing ones are kept.
                    if (_configWatcher == null || !String.Equals(oldConfigPath, _configFilePath, StringComparison.Ordinal))
                    {
                        StartWatchdogs();
                    }
                }
            }
        }

        private void StartWatchdogs()
        {
            if (!String.IsNullOrEmpty(_configFilePath))
            {
                // With this filter, Changed fires for attribute, security, size and time changes,
                // not only for content writes.
                var filter = NotifyFilters.Attributes
                    | NotifyFilters.CreationTime
                    | NotifyFilters.DirectoryName
                    | NotifyFilters.FileName
                    | NotifyFilters.LastAccess
                    | NotifyFilters.LastWrite
                    | NotifyFilters.Security
                    | NotifyFilters.Size;
                // The pointer file's location is fixed, so its watcher is created once and kept
                // across path changes.
                if (_basicConfigWatcher == null)
                {
                    _basicConfigWatcher = new FileSystemWatcher()
                    {
                        Path = GetApplicationPhysicalPath(),
                        Filter = "ConversionServer.xml",
                        NotifyFilter = filter,
                    };
                    _basicConfigWatcher.Changed += OnConfigChanged;
                    _basicConfigWatcher.EnableRaisingEvents = true;
                }

                // The old named-file watcher is disposed before it is replaced, so it stops
                // raising events for the previous path.
                _configWatcher?.Dispose();
                _configWatcher = new FileSystemWatcher()
                {
                    Path = Path.GetDirectoryName(_configFilePath),
                    Filter = Path.GetFileName(_configFilePath),
                    NotifyFilter = filter,
                };
                _configWatcher.Changed += OnConfigChanged;
                _configWatcher.EnableRaisingEvents = true;
            }
        }

        private void OnConfigChanged(object source, FileSystemEventArgs e)
        {
            // To handle case unsaved file
            var fileInfo = new FileInfo(e.FullPath);
            if (fileInfo.Length == 0)
            {
                return;
            }
            // Both watchers pause during Load, so events raised while reloading, including
            // LastAccess from its own reads, are not handled re-entrantly. The finally block
            // re-enables them even if Load throws. Each watcher raises its events on its own
            // thread, so one reload runs at a time.
            lock (_reloading)
            {
                _configWatcher.EnableRaisingEvents = false;
                _basicConfigWatcher.EnableRaisingEvents = false;
                try
                {
                    Load();
                }
                catch (Exception ex) when (ex is ConfigurationErrorsException || ex is XmlException)
                {
                    // A malformed or partly written file keeps the last loaded configuration, and
                    // the change that completes the save reloads it. Thrown on, the exception would
                    // reach the watcher's thread, which on Windows ends the process.
                }
                finally
                {
                    _configWatcher.EnableRaisingEvents = true;
                    _basicConfigWatcher.EnableRaisingEvents = true;
                }
            }
        }

        /// <summary>
        /// Reads the field without the lock, so callers get null before any successful load and the
        /// old or new instance around a reload.
        /// </summary>
        public Configuration GetConverterConfiguration() => _converterConfiguration;

        private bool _disposed = false;

        /// <summary>
        /// Releases the watchers only when called from Dispose; the finalizer path just marks the
        /// instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _basicConfigWatcher?.Dispose();
                    _configWatcher?.Dispose();
                }
                _disposed = true;
            }
        }

        ~ConversionConfigurationManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The watchers are already released, so finalization is skipped.
            GC.SuppressFinalize(this);
        }
    }
}

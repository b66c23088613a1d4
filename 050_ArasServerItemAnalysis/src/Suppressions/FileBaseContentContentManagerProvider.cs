using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Reads suppressions files from the folder provider during initialization.
    /// </summary>
    internal class FileBaseContentContentManagerProvider : SuppressionContentManagerProvider
    {
        /// <summary>
        /// Template name for search suppression files in the folder.
        /// </summary>
        private const string SuppressionFileNamePattern = "ItemAnalysis.Suppressions.*.xml";

        /// <summary>
        /// Path to the folder with suppressions files.
        /// </summary>
        private readonly string _baseFolder;

        /// <summary>
        /// An empty or null folder throws; the folder's existence is not checked here.
        /// </summary>
        public FileBaseContentContentManagerProvider( string baseFolder)
        {
            if (string.IsNullOrEmpty(baseFolder))
            {
                throw new ArgumentNullException("baseFolder");
            }

            _baseFolder = baseFolder;
        }

        public override IEnumerable<ISuppressionContentManager> GetSuppressionManagers()
        {
            // Lazy: the folder is listed only when enumerated, and a missing folder throws at that
            // point. Only top-level files match.
            return Directory.EnumerateFiles(_baseFolder, SuppressionFileNamePattern, SearchOption.TopDirectoryOnly)
                .Select(s => new SuppressionFileManager(_baseFolder, s));
        }
    }
}

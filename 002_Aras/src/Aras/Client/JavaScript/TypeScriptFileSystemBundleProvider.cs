/*
 * Bundle provider that reads TypeScript sources from a directory tree. The content is every *.ts
 * file found recursively, each followed by a newline. The last-modified value is the newest file
 * write time in UTC. Both methods ignore the database argument, and a missing directory yields
 * empty strings.
 */
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;

namespace Aras.Client.JavaScript
{
    class TypeScriptFileSystemBundleProvider : ITypeScriptBundleProvider
    {
        private IFileSystem _fileSystem;
        private string _bundlesDirectoryPath;

        public TypeScriptFileSystemBundleProvider(IFileSystem fileSystem, string bundlesDirectoryPath)
        {
            _fileSystem = fileSystem;
            _bundlesDirectoryPath = bundlesDirectoryPath;
        }

        public string GetBundleContent(string database)
        {
            var files = GetFilesList();

            var stringBuilder = new StringBuilder();

            foreach (var file in files)
            {
                stringBuilder.AppendLine(_fileSystem.File.ReadAllText(file));
            }

            return stringBuilder.ToString();
        }

        public string GetLastModifiedDate(string database)
        {
            var files = GetFilesList();
            string result = string.Empty;

            if (files.Length > 0)
            {
                // Max picks the newest UTC write time, which is formatted to hundredths of a
                // second with no time-zone designator.
                result = files
                    .Select(filePath => _fileSystem.File.GetLastWriteTimeUtc(filePath))
                    .Max()
                   .ToString("yyyy-MM-ddTHH:mm:ss.ff", CultureInfo.InvariantCulture);
            }

            return result;
        }

        private string[] GetFilesList()
        {
            if (_fileSystem.Directory.Exists(_bundlesDirectoryPath))
            {
                var files = _fileSystem.Directory
                 .GetFiles(_bundlesDirectoryPath, "*.ts", SearchOption.AllDirectories);
                return files;
            }
            return new string[0];
        }
    }
}

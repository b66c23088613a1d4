using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Text;

namespace Aras.Client
{
    /// <summary>
    /// Builds the body of javascript/include.aspx: the named script files ("files", paths under
    /// the client root), the named classes ("classes", the scripts javascript/{name}.js) and the
    /// named SVG images ("svg", images/{name}.svg, handed on as a script that registers their
    /// markup). Lists are comma-separated; a name that leaves the client root or names no file
    /// is skipped.
    /// </summary>
    internal class JSManager
    {
        private readonly IFileSystem _fileSystem;
        private readonly string _basePath;
        private readonly string _userAgent;

        public JSManager(IFileSystem fileSystem, string basePath, string userAgent)
        {
            _fileSystem = fileSystem;
            _basePath = _fileSystem.Path.GetFullPath(basePath);
            _userAgent = userAgent;
        }

        public string LoadedContentType { get; private set; } = "application/javascript";

        public string GetContentWithDependencies(string classes, string files, string svg, out IList<string> dependencies)
        {
            dependencies = new List<string>();
            var content = new StringBuilder();
            foreach (var path in Split(classes).Select(name => "javascript/" + name + ".js").Concat(Split(files)))
            {
                var fullPath = Resolve(path);
                if (fullPath != null)
                {
                    dependencies.Add(fullPath);
                    content.AppendLine(_fileSystem.File.ReadAllText(fullPath));
                }
            }

            foreach (var name in Split(svg))
            {
                var fullPath = Resolve("images/" + name + ".svg");
                if (fullPath != null)
                {
                    dependencies.Add(fullPath);
                    content.Append("window.ArasSvg = window.ArasSvg || {}; window.ArasSvg[")
                        .Append(Newtonsoft.Json.JsonConvert.ToString(name)).Append("] = ")
                        .Append(Newtonsoft.Json.JsonConvert.ToString(_fileSystem.File.ReadAllText(fullPath))).AppendLine(";");
                }
            }

            return content.ToString();
        }

        private static IEnumerable<string> Split(string list)
        {
            return (list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        private string Resolve(string relativePath)
        {
            var fullPath = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(_basePath, relativePath.TrimStart('/', '\\')));
            return fullPath.StartsWith(_basePath, StringComparison.Ordinal) && _fileSystem.File.Exists(fullPath) ? fullPath : null;
        }
    }
}

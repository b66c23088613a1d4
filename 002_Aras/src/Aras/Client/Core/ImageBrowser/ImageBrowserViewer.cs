/*
 * Base for the image browser viewers. The constructor settles which folder under the application
 * path a request may browse. Subclasses build an XML data document from that folder and turn it
 * into a view with TransformData. QueryPath falls back to "images" when the path is empty,
 * contains "..", or resolves outside the application path. QueryDirInfo is then the application
 * path combined with QueryPath, and both fields are set before a subclass constructor body runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

namespace Aras.Client.Core.ImageBrowser
{
    internal abstract class ImageBrowserViewer
    {
        protected DirectoryInfo QueryDirInfo;
        protected string QueryPath;

        protected ImageBrowserViewer(string applicationPath, string path)
        {
            // The ".." test runs first, so a path such as "images/../images" also falls back even
            // though it would resolve inside.
            if (string.IsNullOrEmpty(path) || path.Contains("..", System.StringComparison.OrdinalIgnoreCase) || !IsInsideApplicationPath(applicationPath, path))
            {
                QueryPath = "images";
            }
            else
            {
                QueryPath = path;
            }
            QueryDirInfo = new DirectoryInfo(Path.Combine(applicationPath, QueryPath));
        }

        private static bool IsInsideApplicationPath(string applicationPath, string path)
        {
            // Combining with "." and resolving gives an absolute base; a null application path
            // resolves against the current directory. Example: base "/app" and path "images/icons"
            // give "/app/images/icons", which starts with "/app/" and passes. A rooted path such
            // as "/etc" replaces the base in Path.Combine and fails. The comparisons are ordinal,
            // so a difference only in letter case counts as outside.
            string basePath = Path.GetFullPath(Path.Combine(applicationPath ?? string.Empty, "."));
            string fullPath = Path.GetFullPath(Path.Combine(basePath, path));
            // The trailing separator keeps a sibling such as "/app2" from matching the base
            // "/app".
            string basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            return string.Equals(fullPath, basePath, System.StringComparison.Ordinal)
                || fullPath.StartsWith(basePrefix, System.StringComparison.Ordinal);
        }

        public abstract XmlDocument GetView();

        protected abstract XmlDocument GetDataSource();

        protected static XmlDocument TransformData(XmlDocument data, string xsltResourceName, Dictionary<string, string> arguments)
        {
            var xviewHTML = new XmlDocument();
            var memoryStm = new MemoryStream();
            try
            {
                var transformer = new XslCompiledTransform();

                // The stylesheet is a resource embedded in this assembly. It is loaded with DTD
                // processing prohibited and with no XmlResolver on the intermediate document.
                using (var stylesheet = Assembly.GetExecutingAssembly().GetManifestResourceStream(xsltResourceName))
                {
                    var settings = new XmlReaderSettings
                        {                            
                            DtdProcessing = DtdProcessing.Prohibit
                        };

                    using (XmlReader reader = XmlReader.Create(stylesheet, settings))
                    {
                        var xslt = new XmlDocument { XmlResolver = null };
                        xslt.Load(reader);
                        transformer.Load(xslt);
                    }
                }

                var xsltArgumentList = new XsltArgumentList();
                if (arguments != null)
                {
                    foreach (KeyValuePair<string, string> kvp in arguments)
                    {
                        // Each parameter is added with an empty namespace URI, so the stylesheet
                        // must declare it as an unprefixed xsl:param such as baseUrl.
                        xsltArgumentList.AddParam(kvp.Key, string.Empty, kvp.Value);
                    }                    
                }

                transformer.Transform(data, xsltArgumentList, memoryStm);

                memoryStm.Flush();
                // Transform leaves the stream position at the end; without rewinding, Load would
                // find no content to read.
                memoryStm.Seek(0, SeekOrigin.Begin);

                xviewHTML.Load(memoryStm);
            }
            finally
            {
                // Runs even when the transform or the load throws; the result document no longer
                // needs the stream.
                memoryStm.Close();
            }
            return xviewHTML;
        }
    }
}

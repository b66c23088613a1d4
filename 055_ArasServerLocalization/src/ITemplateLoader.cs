using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Aras.Server.Localization;

/// <summary>
/// Message texts by template and name, in a locale.
/// </summary>
internal interface ITemplateLoader
{
    /// <summary>The text, or null when no file of the locale or of English holds it.</summary>
    string GetTemplate(string templateName, string name, string locale);
}

/// <summary>
/// Reads &lt;directory&gt;/xml.&lt;locale&gt;/&lt;template&gt;.xml, then xml.&lt;language&gt;, then the English
/// xml/&lt;template&gt;.xml, each as &lt;ui_resources&gt;&lt;resource key="name" value="text"/&gt;; files are
/// read once.
/// </summary>
internal class XmlTemplateLoader : ITemplateLoader
{
    private readonly string _directory;
    private readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> _files = new(StringComparer.OrdinalIgnoreCase);

    public XmlTemplateLoader(string directory)
    {
        _directory = directory;
    }

    public string GetTemplate(string templateName, string name, string locale)
    {
        var folders = new List<string>();
        if (!string.IsNullOrEmpty(locale))
        {
            folders.Add("xml." + locale);
            var dash = locale.IndexOf('-');
            if (dash > 0) folders.Add("xml." + locale.Substring(0, dash));
        }
        folders.Add("xml");
        foreach (var folder in folders)
        {
            if (Load(Path.Combine(_directory, folder, templateName + ".xml")).TryGetValue(name, out var text))
                return text;
        }
        return null;
    }

    private IReadOnlyDictionary<string, string> Load(string path)
    {
        return _files.GetOrAdd(path, p =>
        {
            var texts = new Dictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(p)) return texts;
            var document = new XmlDocument();
            document.Load(p);
            foreach (XmlElement resource in document.SelectNodes("ui_resources/resource"))
            {
                texts[resource.GetAttribute("key")] = resource.GetAttribute("value");
            }
            return texts;
        });
    }
}

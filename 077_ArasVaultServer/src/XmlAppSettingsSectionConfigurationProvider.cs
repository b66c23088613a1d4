/*
 * Reads a flat key/value dictionary from an XML file by selecting one section, by default
 * /configuration/appSettings. Each element there with a non-blank "key" attribute and a "value"
 * attribute becomes one entry. For example, <add key="LocalPath" value="C:\v"/> yields LocalPath =
 * C:\v.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Configuration;

namespace Aras.Vault.Server
{
    internal class XmlAppSettingsSectionConfigurationProvider : FileConfigurationProvider
    {
        internal XmlAppSettingsSectionConfigurationProvider
            (FileConfigurationSource source, string sectionPath)
            : base(source)
        {
            if (string.IsNullOrWhiteSpace(sectionPath))
            {
                // A blank section path throws ArgumentNullException, even when the value is only
                // whitespace rather than null.
                throw new ArgumentNullException(nameof(sectionPath));
            }

            SectionPath = sectionPath;
        }

        internal XmlAppSettingsSectionConfigurationProvider(FileConfigurationSource source)
            : this(source, "/configuration/appSettings")
        {
        }

        internal string SectionPath { get; }

        public override void Load(Stream stream)
        {
            var document = new XmlDocument();
            document.Load(stream);
            // If the section is absent, Data is left as it was, so the file contributes no keys.
            XmlNode section = document.SelectSingleNode(SectionPath);

            if (section is not null)
            {
                // Keys compare without regard to case, and a later duplicate key overwrites an
                // earlier one.
                var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlNode node in section)
                {
                    // Only element nodes count. Comments and text between elements are skipped.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        string key = node.Attributes["key"]?.InnerText;
                        string value = node.Attributes["value"]?.InnerText;

                        // An empty value is kept, but an element with a missing value attribute or
                        // a blank key is dropped.
                        if (!string.IsNullOrWhiteSpace(key) && value is not null)
                        {
                            data[key] = value;
                        }
                    }
                }

                Data = data;
            }
        }
    }
}

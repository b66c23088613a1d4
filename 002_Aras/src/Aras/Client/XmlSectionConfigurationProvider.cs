/*
 * Loads configuration from the attributes of the child elements under one XPath-selected node of
 * an XML file. Each attribute becomes one flat key in Data.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace Aras.Client
{
    class XmlSectionConfigurationProvider : FileConfigurationProvider
    {
        private readonly string _sectionPath;

        public XmlSectionConfigurationProvider(XmlSectionConfigurationSource source, string sectionPath)
            : base(source)
        {
            if (string.IsNullOrWhiteSpace(sectionPath))
            {
                throw new ArgumentNullException(nameof(sectionPath));
            }
            _sectionPath = sectionPath;
        }

        public override void Load(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);

            // If the path matches nothing, Data is left as it was and the file adds no keys.
            var selectedNode = document.SelectSingleNode(_sectionPath);
            if (selectedNode != null)
            {
                var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                int counter = 0;

                foreach (XmlNode node in selectedNode)
                {
                    if (node.NodeType == XmlNodeType.Element && node.Attributes != null)
                    {
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            if (attr != null)
                            {
                                // Keys take the form section:element:index:attribute and are
                                // compared case-insensitively. For <appSettings><add key="a"
                                // value="1"/></appSettings>, this gives appSettings:add:0:key = a
                                // and appSettings:add:0:value = 1.
                                dictionary[$"{selectedNode.Name}:{node.Name}:{counter}:{attr.Name}"] = attr.Value;
                            }
                        }
                        // The index counts every element child whatever its name, so under section
                        // s, <a/><b x="1"/> yields s:b:1:x, not s:b:0:x.
                        counter++;
                    }
                }

                Data = dictionary;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.TDF.Base
{
    /// <summary>
    /// Helpers shared by the converters and renderers for document XML and resource URIs.
    /// </summary>
    public static class DocumentationUtilities
    {
        private const string VaultUrlPrefix = "vault:///?fileId=";
        private const string LocalUrlPrefix = "../";

        /// <summary>
        /// Registers every prefix declared on the document element, the default namespace under
        /// the empty prefix, so that "aras:..." XPath queries resolve.
        /// </summary>
        public static XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement != null)
            {
                foreach (KeyValuePair<string, string> declaration in document.DocumentElement.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.Local))
                {
                    namespaceManager.AddNamespace(declaration.Key, declaration.Value);
                }
            }

            return namespaceManager;
        }

        /// <summary>
        /// Removes the node's attributes in the namespace that the prefix stands for, and the
        /// declaration of that namespace.
        /// </summary>
        public static void RemoveNodeAttributesByPrefix(XmlNode node, string prefix, XmlNamespaceManager namespaceManager)
        {
            if (node?.Attributes == null)
            {
                return;
            }

            string namespaceUri = namespaceManager?.LookupNamespace(prefix);
            for (int i = node.Attributes.Count - 1; i >= 0; i--)
            {
                XmlAttribute attribute = node.Attributes[i];
                bool isDeclaration = attribute.Prefix == "xmlns" && attribute.LocalName == prefix;
                if (attribute.Prefix == prefix || isDeclaration || (!string.IsNullOrEmpty(namespaceUri) && attribute.NamespaceURI == namespaceUri))
                {
                    node.Attributes.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// True for an "xmlns" attribute that declares the manager's default namespace.
        /// </summary>
        public static bool IsDefaultNamespaceAttribute(XmlAttribute attribute, XmlNamespaceManager namespaceManager)
        {
            return attribute != null && attribute.Name == "xmlns"
                && (namespaceManager == null || attribute.Value == namespaceManager.DefaultNamespace);
        }

        public static bool IsVaultUrl(string url)
        {
            return url != null && url.StartsWith(VaultUrlPrefix, StringComparison.Ordinal);
        }

        public static string ExtractFileIdFromVaultUrl(string url)
        {
            return IsVaultUrl(url) ? url.Substring(VaultUrlPrefix.Length) : string.Empty;
        }

        public static bool IsLocalUrl(string url)
        {
            return url != null && url.StartsWith(LocalUrlPrefix, StringComparison.Ordinal);
        }
    }
}

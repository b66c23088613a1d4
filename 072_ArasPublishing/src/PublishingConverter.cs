/*
 * Turns a publishing request into one uploaded file: a single rendered document, or a zip of
 * documents plus their resources. Convert calls Initialize first, which reads the JSON task data
 * into ConversionSettings and creates the Innovator instance, vault manager, resource manager and
 * renderer. It then calls AddToConversionGroup for the root document. That call filters
 * conditional blocks and resolves internal, external and generated-content references; following a
 * link can add further documents to ConversionGroup, recursively. ExecuteConversion then renders
 * every document that at least one link targets, optionally zips the conversion folder, and
 * uploads the result to the vault. PublishingResourceManager shares the converter's directories
 * and URLs to download images into a local Resources folder in standalone mode.
 */
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Aras.Publishing.Properties;
using Aras.TDF.Base;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Aras.Cryptography;
using Aras.Net;

namespace Aras.Publishing
{
    public class PublishingConverter : IConverter
    {
        /// <summary>
        /// Makes Dispose idempotent, so the vault manager is released only once.
        /// </summary>
        private bool _disposed;
        private System.Configuration.Configuration converterConfiguration;
        /// <summary>
        /// Caches the client URL worked out on first read. Later changes to
        /// UseInternalInnovatorUrls do not affect it.
        /// </summary>
        private string _clientUrl;

        #region props
        internal virtual string FeatureName => "Aras.PublishingService";
        public VaultManager VaultManager { get; protected set; }

        public System.Configuration.Configuration ConverterConfiguration
        {
            // Falls back to the shared converter configuration when no configuration was passed to
            // the constructor.
            get => converterConfiguration ?? ConversionConfigurationManager.GetInstance().GetConverterConfiguration();
            protected set => converterConfiguration = value;
        }

        public bool IsInitialized { get; set; }
        public DirectoryInfo ConversionDirectory { get; protected set; }
        public DirectoryInfo ResourceDirectory { get; protected set; }

        protected ConversionSettings ConversionSettings{ get; set; }
        protected ConversionContext Context { get; set; }
        protected Innovator InnovatorInstance { get; set; }
        protected PublishingResourceManager ResourceManager { get; set; }
        /// <summary>
        /// Keyed by document id and kept in insertion order, which GetConversionList relies on.
        /// OrderedDictionary.Add throws on a duplicate id, and ResolveLinkReference only adds ids
        /// that are not yet present.
        /// </summary>
        protected OrderedDictionary ConversionGroup { get; }
        protected Hashtable ValidationHelperCache { get; }

        protected Rendering.DocumentRenderer DocumentRenderer { get; set; }
        protected Dictionary<string, List<XmlNode>> ResourceReferenceCache { get; }
        /// <summary>
        /// Maps a link target XmlNode instance to its anchor name, so a target reached by several
        /// links gets a single anchor.
        /// </summary>
        protected internal Hashtable LinkTargetUrlsCache { get; }
        /// <summary>
        /// Set to true for standalone resource allocation. It then selects the internal client URL
        /// and internal vault URLs instead of the public ones.
        /// </summary>
        protected internal bool UseInternalInnovatorUrls { get; set; }

        public string InnovatorClientUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_clientUrl))
                {
                    ConversionServerConfigurationSection caSettings = (ConversionServerConfigurationSection)ConverterConfiguration.GetSection("ConversionServer");
                    string clientUrl = string.Empty;
                    if (caSettings.InnovatorClient != null)
                    {
                        // Trailing slashes are trimmed because callers append "/" plus a relative
                        // path.
                        clientUrl = (UseInternalInnovatorUrls ? caSettings.InnovatorClient.InternalUrl : caSettings.InnovatorClient.PublicUrl)?.ToString().TrimEnd('/');
                    }

                    if (string.IsNullOrEmpty(clientUrl))
                    {
                        string ivUrl = caSettings.InnovatorServer.Url.ToString();
                        clientUrl = ivUrl.Substring(0, ivUrl.IndexOf("/Server/", StringComparison.Ordinal) + 1) + "Client";
                    }

                    _clientUrl = clientUrl;
                }

                return _clientUrl;
            }
        }

        #endregion

        #region Constructors

        public PublishingConverter()
        {
            ValidationHelperCache = new Hashtable();
            ConversionGroup = new OrderedDictionary();
            ResourceReferenceCache = new Dictionary<string, List<XmlNode>>();
            LinkTargetUrlsCache = new Hashtable();
        }

        /// <summary>
        /// A VaultManager passed here is kept by Initialize instead of a new one being created.
        /// Dispose will dispose it.
        /// </summary>
        public PublishingConverter(VaultManager vaultManager, System.Configuration.Configuration configuration) : this()
        {
            VaultManager = vaultManager;
            ConverterConfiguration = configuration;
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
        }
        
        /// <summary>
        /// Disposes the vault manager whether it was passed in or created by Initialize, then marks
        /// the converter as uninitialized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    IsInitialized = false;
                    VaultManager?.Dispose();
                    VaultManager = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Returns an empty list when the context is null or nothing was uploaded. Otherwise it
        /// returns one result holding the vault path of the uploaded file.
        /// </summary>
        public virtual IList<FileConversionResult> Convert(ConversionContext context)
        {
            IList<FileConversionResult> generatedFiles = new List<FileConversionResult>();

            if (Initialize(context))
            {
                // The root document starts with a link count of 1, so it is output even though
                // nothing links to it.
                DocumentConversionInfo info = new DocumentConversionInfo(InnovatorInstance, ConversionSettings.DocumentId, ConversionSettings.LanguageCode, ConversionSettings, 1);
                AddToConversionGroup(info);
                string zipUrl = ExecuteConversion();
                if (!string.IsNullOrEmpty(zipUrl))
                {
                    generatedFiles.Add(new FileConversionResult(zipUrl, "success"));
                }
            }

            return generatedFiles;
        }

        protected virtual void CheckFeatureLicense()
        {
            InnovatorInstance.ConsumeLicense(FeatureName);
        }

        /// <summary>
        /// Order matters here. The Innovator instance must exist before CheckFeatureLicense uses
        /// it, and ConversionSettings must be parsed before the standalone check and before any
        /// reference resolution. Throws ArgumentException when the task has no user data; returns
        /// false only when the context is null.
        /// </summary>
        protected bool Initialize(ConversionContext context)
        {
            IsInitialized = false;

            if (context != null)
            {
                Context = context;

                var conversionTask = Context.ConversionTask;

                if (!string.IsNullOrEmpty(conversionTask.UserData))
                {
                    InnovatorInstance = new Innovator(Context.Connection);
                    CheckFeatureLicense();

                    ConversionSettings = Aras.Publishing.ConversionSettings.FromJson(conversionTask.UserData);
                    ConversionDirectory = new DirectoryInfo(Context.ConversionTempFolder);
                    VaultManager = VaultManager ?? new VaultManager(Context.Connection, Context.ConversionTempFolder);
                    ResourceManager = new PublishingResourceManager(this);
                    DocumentRenderer = CreateDocumentRenderer(InnovatorInstance);
                    if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
                    {
                        UseInternalInnovatorUrls = true;
                        // Creates the Resources subfolder that PublishingResourceManager downloads
                        // into and that relative image paths point to.
                        ResourceDirectory = Directory.CreateDirectory(ConversionDirectory.FullName + Path.DirectorySeparatorChar + "Resources");
                    }
                    IsInitialized = true;
                }
                else
                {
                    throw new ArgumentException("Missed mandatory conversion data.");
                }
            }
            return IsInitialized;
        }

        protected virtual void ApplySchemaSettings(DocumentConversionInfo documentInfo)
        {
        }

        protected string GetStyleContent(Item styleSheet)
        {
            string css = string.Empty;

            while (styleSheet != null)
            {
                string style = styleSheet.getProperty("style_content");
                if (!string.IsNullOrEmpty(style))
                {
                    css = "\n/* " + styleSheet.getProperty("name") + " */\n" + style + css;
                }

                string parentStyle = styleSheet.getProperty("parent_stylesheet");
                if (string.IsNullOrEmpty(parentStyle))
                {
                    break;
                }

                styleSheet = InnovatorInstance.getItemById("tp_Stylesheet", parentStyle);
            }

            return css;
        }

        /// <summary>
        /// Builds directory, optional subfolder, file name, optional "_language" suffix and
        /// extension. For example, ("Resources", "abc", "en", ".html") gives
        /// "&lt;ConversionDirectory&gt;\Resources\abc_en.html" on Windows. The extension must
        /// include its dot.
        /// </summary>
        public string GenerateConversionFilePath(string subdirectoryName, string fileName, string languageCode, string fileExtension)
        {
            StringBuilder pathBuilder = new StringBuilder(ConversionDirectory.FullName);
            pathBuilder.Append(
                string.IsNullOrEmpty(subdirectoryName) ? string.Empty : Path.DirectorySeparatorChar + subdirectoryName);
            pathBuilder.Append(Path.DirectorySeparatorChar).Append(fileName);
            pathBuilder.Append(!string.IsNullOrEmpty(languageCode) ? '_' + languageCode : string.Empty);
            pathBuilder.Append(fileExtension);
            return pathBuilder.ToString();
        }

        /// <summary>
        /// Separate document allocation writes one file per document. Otherwise all documents go
        /// into one file named after the first document in the list. A zip is produced whenever
        /// there is more than one output file or there are local resources; otherwise the single
        /// rendered file itself is uploaded.
        /// </summary>
        protected virtual string ExecuteConversion()
        {
            IList<DocumentConversionInfo> conversionList = GetConversionList();

            bool isSeparateDocAllocation = ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate;

            // Separate allocation implies zipping even without standalone resources, because it
            // produces several files.
            bool isStandaloneResource = isSeparateDocAllocation || ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone;

            string zipPath = GenerateConversionFilePath(string.Empty, ConversionSettings.DocumentId, ConversionSettings.LanguageCode,
                isStandaloneResource ? ".zip" : ConversionSettings.FileExtension);

            if (isStandaloneResource)
            {
                if (isSeparateDocAllocation)
                {
                    // Blocked documents get no output file. Schema settings are applied to each
                    // document just before it is rendered.
                    foreach (DocumentConversionInfo documentInfo in conversionList)
                    {
                        if (!documentInfo.IsBlocked)
                        {
                            string filePath = GenerateConversionFilePath(string.Empty, documentInfo.DocumentId, ConversionSettings.LanguageCode, ConversionSettings.FileExtension);

                            ApplySchemaSettings(documentInfo);
                            ConvertDocument(filePath, documentInfo);
                        }
                    }
                }
                else
                {
                    // In grouped mode, only the first document's schema settings are applied, and
                    // they serve the whole group.
                    string filePath = GenerateConversionFilePath(string.Empty, conversionList[0].DocumentId, ConversionSettings.LanguageCode, ConversionSettings.FileExtension);

                    ApplySchemaSettings(conversionList[0]);
                    ConvertDocumentGroup(filePath, conversionList);
                }

                // The conversion folder is copied into a fresh GUID subfolder, and that copy is
                // zipped. As a result, the archive written into the conversion folder is not among
                // the files being zipped.
                string zipFolder = Path.Combine(ConversionDirectory.FullName, Guid.NewGuid().ToString());
                Directory.CreateDirectory(zipFolder);
                CopyDirectory(ConversionDirectory.FullName, zipFolder);

                FastZip fastZip = new FastZip() { CreateEmptyDirectories = true };
                fastZip.CreateZip(zipPath, zipFolder, true, string.Empty);
            }
            else
            {
                ApplySchemaSettings(conversionList[0]);
                ConvertDocumentGroup(zipPath, conversionList);
            }

            string resultPath = UploadFileOnVault(zipPath);

            return resultPath;
        }

        /// <summary>
        /// Copies files and subfolders recursively.
        /// </summary>
        internal void CopyDirectory(string sourceDirectoryPath, string targetDirectoryPath)
        {
            CopyAll(new DirectoryInfo(sourceDirectoryPath), new DirectoryInfo(targetDirectoryPath), targetDirectoryPath);
        }

        private void CopyAll(DirectoryInfo sourceDir, DirectoryInfo targetDir, string targetDirectoryPath)
        {
            foreach (FileInfo fi in sourceDir.GetFiles())
            {
                fi.CopyTo(Path.Combine(targetDir.FullName, fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in sourceDir.GetDirectories())
            {
                // Skips the target folder itself, which lives inside the source. Without this the
                // copy would recurse into its own output.
                if (diSourceSubDir.FullName != targetDirectoryPath)
                {
                    DirectoryInfo nextTargetSubDir = targetDir.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir, targetDirectoryPath);
                }

            }
        }

        protected virtual Rendering.DocumentRenderer CreateDocumentRenderer(Innovator innovatorInstance)
        {
            return new Rendering.DocumentRenderer(innovatorInstance);
        }

        protected virtual void ConvertDocument(string filePath, DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                using (TextWriter writer = File.CreateText(filePath))
                {
                    writer.Write(DocumentRenderer.Render(documentInfo.Xml));
                }
            }
        }

        protected virtual void ConvertDocumentGroup(string filePath, IList<DocumentConversionInfo> conversionList)
        {
            if (conversionList != null)
            {
                using (TextWriter writer = File.CreateText(filePath))
                {
                    writer.Write(DocumentRenderer.RenderGroup(conversionList));
                }
            }
        }

        protected string UploadFileOnVault(string filePath)
        {
            FileInfo resultFile = new FileInfo(filePath);
            // The vault path is looked up by the same FileInfo instance that was passed to
            // UploadFiles.
            var vaultsResult = VaultManager.UploadFiles(new List<FileInfo> { resultFile });
            return vaultsResult[resultFile];
        }

        /// <summary>
        /// The document is registered before its references are resolved, so a link back to it
        /// finds it in ConversionGroup instead of creating it again. Blocked documents are
        /// registered but not processed.
        /// </summary>
        protected virtual void AddToConversionGroup(DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                ConversionGroup.Add(documentInfo.DocumentId, documentInfo);
                if (!documentInfo.IsBlocked)
                {
                    ApplyFilter(documentInfo, ConversionSettings.FilterCondition);
                    ResolveInternalReferences(documentInfo);
                    // Must follow ResolveInternalReferences and ApplyFilter: links and images
                    // inside blocks removed by the filter are never resolved.
                    ResolveExternalReferences(documentInfo);
                    ResolveGeneratedContentReferences(documentInfo);
                }
            }
        }

        protected virtual IList<DocumentConversionInfo> GetConversionList()
        {
            List<DocumentConversionInfo> conversionList = new List<DocumentConversionInfo>();

            foreach (DictionaryEntry entry in ConversionGroup)
            {
                DocumentConversionInfo info = (DocumentConversionInfo)entry.Value;
                // A document is output only when some link targets it; the root is added with a count
                // of 1, so it is always first in the list.
                if (info.LinksCount > 0)
                {
                    conversionList.Add(info);
                }
            }

            return conversionList;
        }

        /// <summary>
        /// Content links become "docId/url". Links inside a references block become
        /// "docId/blockId:url", and the colon later tells ResolveLinkReference to search the
        /// references section. Each link node is resolved on its own.
        /// </summary>
        protected void ResolveInternalReferences(DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                XmlElement documentNode = documentInfo.Xml.DocumentElement;

                XmlNodeList documentLinkNodes = documentNode.SelectSingleNode("aras:content", documentInfo.NamespaceManager).SelectNodes(
                    string.Format(CultureInfo.InvariantCulture, ".//*[@{0} ='internalelement' and @{1}]",
                    "linktype",
                    "url"));

                string documentId = documentInfo.DocumentId;
                foreach (XmlNode documentLinkNode in documentLinkNodes)
                {
                    string linkUrl = documentLinkNode.Attributes["url"].Value;
                    string fullLinkPath = documentId + '/' + linkUrl;
                    ResolveLinkReference(documentInfo, fullLinkPath, new List<XmlNode> { documentLinkNode });
                }

                foreach (XmlElement referenceNode in documentNode.SelectSingleNode("aras:references", documentInfo.NamespaceManager).SelectNodes(
                    string.Format(CultureInfo.InvariantCulture, "./*[.//*[@{0} ='internalelement' and @{1}]]",
                    "linktype",
                    "url")))
                {
                    foreach (XmlNode referenceLinkNode in referenceNode.SelectNodes(
                        string.Format(CultureInfo.InvariantCulture, ".//*[@{0} ='internalelement' and @{1}]",
                        "linktype",
                        "url")))
                    {
                        string relativeLinkPath = referenceLinkNode.Attributes["url"].Value;
                        string fullLinkPath = documentId + '/' + referenceNode.GetAttribute("blockId") + ':' + relativeLinkPath;
                        ResolveLinkReference(documentInfo, fullLinkPath, new List<XmlNode> { referenceLinkNode });
                    }
                }
            }
        }

        /// <summary>
        /// Groups every element that carries a reference's ref-id by the link path or image source,
        /// so each distinct path is resolved once for all of its holders. Image resources are
        /// downloaded through UploadRequiredResources before any image is resolved, because
        /// GetResourceRelativePath returns an empty string for resources not yet cached.
        /// </summary>
        protected void ResolveExternalReferences(DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                XmlNode documentNode = documentInfo.Xml.DocumentElement;

                XmlNodeList externalReferences = documentNode.SelectNodes("aras:references/*[@ref-id]", documentInfo.NamespaceManager);
                Dictionary<string, List<XmlNode>> links = new Dictionary<string, List<XmlNode>>();
                Dictionary<string, List<XmlNode>> images = new Dictionary<string, List<XmlNode>>();

                foreach (XmlNode referenceNode in externalReferences)
                {
                    string referenceId = referenceNode.Attributes["ref-id"].Value;

                    string referenceNodesXPath = string.Format(CultureInfo.InvariantCulture, ".//*[@{0}='{1}']", "ref-id", referenceId);
                    // Searches the whole document, so holders in the content and in the references
                    // section are both collected.
                    XmlNodeList referenceHolderNodes = documentNode.SelectNodes(referenceNodesXPath);

                    // processing links
                    if (referenceNode.Name == "aras:link")
                    {
                        XmlAttribute pathAttribute = referenceNode.Attributes["path"];
                        if (pathAttribute != null)
                        {
                            string path = pathAttribute.Value;

                            if (!links.ContainsKey(path))
                            {
                                links.Add(path, new List<XmlNode>());
                            }

                            List<XmlNode> existingNodes = links[path];
                            foreach (XmlNode node in referenceHolderNodes)
                            {
                                existingNodes.Add(node);
                            }
                        }
                    }
                    else if (referenceNode.Name == "aras:image")
                    {
                        XmlAttribute srcAttribute = referenceNode.Attributes["src"];
                        if (srcAttribute != null)
                        {
                            string path = srcAttribute.Value;
                            if (!images.ContainsKey(path))
                            {
                                images.Add(path, new List<XmlNode>());
                            }

                            List<XmlNode> existingNodes = images[path];
                            foreach (XmlNode node in referenceHolderNodes)
                            {
                                existingNodes.Add(node);
                            }

                            if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
                            {
                                // Only standalone mode queues a download. Otherwise the image
                                // keeps a remote URL.
                                ResourceManager.AddResourceRequest(srcAttribute.Value);
                            }
                        }
                    }
                }

                foreach (KeyValuePair<string, List<XmlNode>> pair in links)
                {
                    ResolveLinkReference(documentInfo, pair.Key, pair.Value);
                }

                ResourceManager.UploadRequiredResources();

                foreach (KeyValuePair<string, List<XmlNode>> pair in images)
                {
                    ResolveImageReference(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Replaces each placeholder element whose aras:id matches a child of aras:generatedContent
        /// with a copy of that child.
        /// </summary>
        protected static void ResolveGeneratedContentReferences(DocumentConversionInfo documentInfo)
        {
            if (documentInfo != null)
            {
                XmlNode documentNode = documentInfo.Xml.DocumentElement;

                XmlNode generatedContent = documentNode.SelectSingleNode("aras:generatedContent", documentInfo.NamespaceManager);

                if (generatedContent != null)
                {
                    // The container is detached first, so the aras:id search below cannot match
                    // the generated nodes themselves.
                    documentNode.RemoveChild(generatedContent);
                    foreach (XmlNode referenceNode in generatedContent.ChildNodes)
                    {
                        string referenceId = referenceNode.Attributes["aras:id"].Value;
                        string referenceNodesXPath = string.Format(CultureInfo.InvariantCulture, ".//*[@{0}='{1}']", "aras:id", referenceId);
                        foreach (XmlNode node in documentNode.SelectNodes(referenceNodesXPath, documentInfo.NamespaceManager))
                        {
                            // A clone is inserted because one node can have only one parent, and
                            // several placeholders may share an id.
                            node.ParentNode.ReplaceChild(referenceNode.Clone(), node);
                        }
                    }
                }
            }
        }

        protected void ResolveImageReference(string imageUri, IList<XmlNode> imageNodes)
        {
            if (!string.IsNullOrEmpty(imageUri) && imageNodes != null)
            {
                string imageUrl = imageUri;

                if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
                {
                    imageUrl = ResourceManager.GetResourceRelativePath(imageUri);
                }
                else if (DocumentationUtilities.IsVaultUrl(imageUri))
                {
                    VaultUrlType vaultUrlType = UseInternalInnovatorUrls ? VaultUrlType.InternalUrl : VaultUrlType.PublicUrl;
                    string fileId = DocumentationUtilities.ExtractFileIdFromVaultUrl(imageUri);
                    imageUrl = InnovatorInstance.getFileUrl(fileId, UrlType.SecurityToken, vaultUrlType);
                }
                else if (DocumentationUtilities.IsLocalUrl(imageUri))
                {
                    imageUrl = InnovatorClientUrl + "/" + imageUri.Substring("../".Length);
                }

                foreach (XmlNode imageNode in imageNodes)
                {
                    ((XmlElement)imageNode).SetAttribute("src", imageUrl);
                }
            }
        }

        /// <summary>
        /// Reads the AML stored on the nearest enclosing aras:block that has aras:itemAML, and
        /// loads it into a new item. The caller uses it to learn the linked document's item type.
        /// </summary>
        internal Item GetContainerDocumentItem(XmlNode node)
        {
            XmlNamespaceManager nsm = DocumentationUtilities.CreateNamespaceManager(node.OwnerDocument);

            XmlElement aml = (XmlElement)node.SelectSingleNode("./ancestor::aras:block[@aras:itemAML]", nsm);

            string docAml = aml.GetAttribute("aras:itemAML");

            Item docItem = InnovatorInstance.newItem();

            docItem.loadAML(docAml);

            return docItem;
        }
        
        protected void ResolveLinkReference(DocumentConversionInfo ownerDocument, string linkPath, IList<XmlNode> linkNodes)
        {
            if (!string.IsNullOrEmpty(linkPath) && linkNodes != null && ownerDocument != null)
            {
                int idx = linkPath.IndexOf("/", StringComparison.Ordinal);
                string docId = linkPath.Substring(0, idx);
                string elementPath = linkPath.Substring(idx + 1);

                bool isFromComparison = elementPath.Contains(":");

                elementPath = isFromComparison ? elementPath.Replace(":", "/") : elementPath;

                string[] idList = elementPath.Split('/');

                DocumentConversionInfo refDocInfo = (DocumentConversionInfo)ConversionGroup[docId];

                bool isInnerRef = ownerDocument.Xml.SelectSingleNode("//aras:references//aras:block[@blockId='" + docId + "']", ownerDocument.NamespaceManager)
                                  != null;

                // A docId matching a block inside the owner's references means the target is
                // embedded in the owner document itself.
                if (isInnerRef)
                {
                    refDocInfo = ownerDocument;
                }
                else if (refDocInfo == null)
                {
                    Item docContainer = GetContainerDocumentItem(linkNodes.First());
                    // The linked document reuses the task's JSON settings, with only the document
                    // id and item type replaced. It starts with a link count of 0.
                    Dictionary<string, string> linkedDocData = JsonConvert.DeserializeObject<Dictionary<string, string>>(Context.ConversionTask.UserData);

                    linkedDocData["documentId"] = docId;
                    linkedDocData["documentItemType"] = docContainer.getType();

                    ConversionSettings settings = Aras.Publishing.ConversionSettings.FromDictionary(linkedDocData);

                    refDocInfo = new DocumentConversionInfo(InnovatorInstance, docId, settings.LanguageCode, settings, 0);

                    // Under Skip, the document is loaded to locate the target but is never added
                    // to ConversionGroup, so GetConversionList never outputs it.
                    if (ConversionSettings.DocumentAllocation != LinkedDocumentAllocationType.Skip)
                    {
                        // This recurses: the linked document's own references are resolved now and
                        // may add further documents.
                        AddToConversionGroup(refDocInfo);
                    }
                }

                if (!refDocInfo.IsBlocked)
                {
                    StringBuilder linkTargetIdBuilder = new StringBuilder("/");

                    if (isFromComparison)
                    {
                        linkTargetIdBuilder.Append("/aras:references//*[@aras:id='").Append(idList[idList.Length - 1]).Append("']");
                    }
                    else
                    {
                        for (int i = 0; i < idList.Length; i++)
                        {
                            linkTargetIdBuilder.Append("/*[@aras:id='").Append(idList[i]).Append("']");
                        }
                    }

                    XmlNode linkTarget = refDocInfo.Xml.SelectSingleNode(linkTargetIdBuilder.ToString(), refDocInfo.NamespaceManager);
                    if (linkTarget != null)
                    {
                        string linkTargetUrl = (string)LinkTargetUrlsCache[linkTarget];
                        if (string.IsNullOrEmpty(linkTargetUrl))
                        {
                            byte[] bytes = Encoding.Unicode.GetBytes(linkPath);
                            // The anchor is "link_" plus the 16 hex digits of the XxHash64 of the
                            // UTF-16 link path, so the same path always yields the same anchor.
                            // When a target is reached by several paths, the first path's anchor
                            // is kept through LinkTargetUrlsCache.
                            string hash = BitConverter.ToString(new HashAlgorithmProvider().CreateXxHash64Algorithm().ComputeHash(bytes)).Replace("-", string.Empty);
                            linkTargetUrl = "link_" + hash;
                            ((XmlElement)linkTarget).SetAttribute("linkTarget", linkTargetUrl);
                            LinkTargetUrlsCache.Add(linkTarget, linkTargetUrl);
                        }

                        string locDocInfo = string.IsNullOrEmpty(ConversionSettings.LanguageCode) ? string.Empty : '_' + ConversionSettings.LanguageCode;
                        // Separate allocation links to another file, such as "D1_en.html#link_…".
                        // Otherwise the link is a fragment within the single output.
                        string docInfo = ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate
                            ? docId + locDocInfo + ConversionSettings.FileExtension + '#'
                            : "#";

                        foreach (XmlNode node in linkNodes)
                        {
                            ((XmlElement)node).SetAttribute("url", docInfo + linkTargetUrl);
                        }

                        refDocInfo.IncreaseLinkCounter();
                    }
                }
                else
                {
                    // Links into a blocked document lose their "link" attribute instead of being
                    // resolved.
                    foreach (XmlNode node in linkNodes)
                    {
                        ((XmlElement)node).RemoveAttribute("link");
                    }
                }
            }
        }

        /// <summary>
        /// Filter JSON maps a key to its allowed values. A block is dropped when, for any key
        /// it shares with the filter, none of its values is allowed. Keys not in the filter never
        /// drop a block.
        /// </summary>
        protected static void ApplyFilter(DocumentConversionInfo documentInfo, string filterCondition)
        {
            // Example: with filter {"os":["win"]}, a block with {"os":["linux","win"],"ver":["2"]}
            // is kept and loses its aras:condition attribute, while {"os":["mac"]} is removed from
            // the document. Does nothing when the filter string is null or empty.
            if (documentInfo != null && !string.IsNullOrEmpty(filterCondition))
            {
                Dictionary<string, List<string>> conversionFilter = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(filterCondition);

                XmlNodeList conditionalBlocks = documentInfo.Xml.SelectNodes("//*[@aras:condition != '']", documentInfo.NamespaceManager);

                for (int i = 0; i < conditionalBlocks.Count; i++)
                {
                    XmlNode block = conditionalBlocks[i];

                    XmlAttribute appliedCondition = block.Attributes["aras:condition"];

                    Dictionary<string, List<string>> blockConditions = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(appliedCondition.Value);
                    bool shouldBeKept = true;
                    // The first shared key without an allowed value decides that the block is dropped.
                    foreach (KeyValuePair<string, List<string>> pair in blockConditions)
                    {
                        string key = pair.Key;
                        if (conversionFilter.ContainsKey(key))
                        {
                            shouldBeKept = false;
                            foreach (string value in blockConditions[key])
                            {
                                if (conversionFilter[key].Contains(value))
                                {
                                    shouldBeKept = true;
                                    break;
                                }
                            }

                            if (!shouldBeKept)
                            {
                                break;
                            }
                        }
                    }

                    if (!shouldBeKept)
                    {
                        block.ParentNode.RemoveChild(block);
                    }
                    else
                    {
                        block.Attributes.Remove(appliedCondition);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a GUID as 32 hex digits without hyphens. It is used as the name of downloaded
        /// resource files.
        /// </summary>
        public virtual string GenerateFileId()
        {
            return Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Queues the image sources a document needs, downloads them into the converter's Resources
    /// folder in one pass, and maps each source location to its local file name.
    /// </summary>
    public class PublishingResourceManager
    {
        private readonly PublishingConverter Converter;
        /// <summary>
        /// Maps the original source location, such as a vault URI or "../" path, to the file name
        /// saved in Resources.
        /// </summary>
        private readonly Dictionary<string, string> ResourceCache = new Dictionary<string, string>();
        /// <summary>
        /// Sources queued for the next UploadRequiredResources call. The queue is cleared after
        /// each call.
        /// </summary>
        private readonly List<string> RequiredList = new List<string>();

        public PublishingResourceManager(PublishingConverter converter)
        {
            Converter = converter;
        }

        /// <summary>
        /// Ignores sources already downloaded or already queued, so each resource is fetched at
        /// most once.
        /// </summary>
        public void AddResourceRequest(string resourceLocation)
        {
            if (!ResourceCache.ContainsKey(resourceLocation) && !RequiredList.Contains(resourceLocation))
            {
                RequiredList.Add(resourceLocation);
            }
        }

        public int ResourceCount => ResourceCache.Count;

        public string GetResourceFileName(string resourceLocation)
        {
            if (!ResourceCache.ContainsKey(resourceLocation))
            {
                return string.Empty;
            }

            return ResourceCache[resourceLocation];
        }

        public string GetResourceRelativePath(string resourceLocation)
        {
            StringBuilder resultPathBuilder = new StringBuilder();
            if (ResourceCache.ContainsKey(resourceLocation))
            {
                resultPathBuilder.Append("./")
                                 .Append("Resources");
                resultPathBuilder.Append("/").Append(ResourceCache[resourceLocation]);
            }

            return resultPathBuilder.ToString();
        }

        /// <summary>
        /// Relies on ResourceDirectory, which Initialize sets only for standalone resource
        /// allocation.
        /// </summary>
        public string GetResourceAbsolutePath(string resourceLocation)
        {
            StringBuilder resultPathBuilder = new StringBuilder();

            if (ResourceCache.ContainsKey(resourceLocation))
            {
                resultPathBuilder.Append(Converter.ResourceDirectory.FullName);
                resultPathBuilder.Append(Path.DirectorySeparatorChar).Append(ResourceCache[resourceLocation]);
            }

            return resultPathBuilder.ToString();
        }

        /// <summary>
        /// Vault sources are collected and downloaded in one batch, then moved into Resources as
        /// "&lt;fileId&gt;&lt;ext&gt;". Local "../" sources are fetched one by one from the client
        /// URL. Any other source is not downloaded, so its relative path stays empty.
        /// </summary>
        public void UploadRequiredResources()
        {
            if (RequiredList.Count > 0)
            {
                List<string> vaultResources = new List<string>();

                foreach (string requiredUri in RequiredList)
                {
                    if (requiredUri.IndexOf("vault:///?fileId=", StringComparison.Ordinal) == 0)
                    {
                        vaultResources.Add(requiredUri.Substring("vault:///?fileId=".Length));
                    }
                    else if (requiredUri.IndexOf("../", StringComparison.Ordinal) == 0)
                    {
                        string resourceUrl = Converter.InnovatorClientUrl + "/" + requiredUri.Substring("../".Length);
                        string fileId = Converter.GenerateFileId();
                        // The extension is taken from the last '.' in the URL. For example,
                        // "../images/a.png" is saved as "Resources/<32 hex digits>.png".
                        string extension = resourceUrl.Substring(resourceUrl.LastIndexOf(".", StringComparison.Ordinal));

                        string filePath = Converter.GenerateConversionFilePath("Resources", fileId, string.Empty, extension);

                        using (ArasWebClient webClient = new ArasWebClient())
                        {
                            webClient.DownloadFile(resourceUrl, filePath);
                        }

                        FileInfo file = new FileInfo(filePath);
                        if (file.Exists)
                        {
                            ResourceCache.Add(requiredUri, file.Name);
                        }
                    }
                }

                if (vaultResources.Count > 0)
                {
                    IDictionary<string, FileInfo> downloadedFiles = Converter.VaultManager.DownloadFiles(vaultResources);
                    foreach (string fileId in downloadedFiles.Keys)
                    {
                        FileInfo file = downloadedFiles[fileId];
                        if (file.Exists)
                        {
                            string path = Converter.GenerateConversionFilePath("Resources", fileId, string.Empty, file.Extension);

                            file.MoveTo(path);

                            // Cached under the full vault URI so lookups by the original image
                            // source match.
                            ResourceCache.Add("vault:///?fileId=" + fileId, file.Name);
                        }
                    }
                }

                RequiredList.Clear();
            }
        }

        /// <summary>
        /// Passes each request through ApplicationRequestProvider with a per-instance cookie
        /// container provider before it is sent.
        /// </summary>
        private sealed class ArasWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                ICookieContainerProvider cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
                return ApplicationRequestProvider.Instance.GetWebRequest(request, cookieContainerProvider);
            }
        }
    }
}

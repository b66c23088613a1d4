/*
 * Builds the folder tree of the image browser. GetView runs an XML document with two top-level
 * directory nodes through the SubDirectoryTree stylesheet. The first node is the query directory
 * and the second is customer/images under the application path. Utils.ReadDirectoryRecursive fills
 * in each node's subfolders, and a missing folder leaves its node empty.
 */
using System.IO;
using System.Xml;

namespace Aras.Client.Core.ImageBrowser
{
    internal class DirectoryViewer : ImageBrowserViewer
    {
        private const string CustomerImagesFolderRelativePath = "customer/images";
        private readonly DirectoryInfo _customerDireInfo;

        public DirectoryViewer(string applicationPath, string path)
            : base(applicationPath, path)
        {
            // Built from the application path, not from the requested path, so the Customer tree
            // is the same for every request.
            string direPath = Path.Combine(applicationPath, CustomerImagesFolderRelativePath);
            _customerDireInfo = new DirectoryInfo(direPath);
        }

        public override XmlDocument GetView()
        {
            return TransformData(GetDataSource(), "Aras.Client.ImageBrowser.SubDirectoryTree.xslt", null);
        }

        protected override XmlDocument GetDataSource()
        {
            var xdResult = new XmlDocument();
            xdResult.LoadXml("<root />");

            XmlElement xImages = xdResult.CreateElement("directory");
            xImages.SetAttribute("name", "Images");
            // Fixed to "images" even when QueryDirInfo points elsewhere; child paths are built
            // from this attribute, not from the real folder name.
            xImages.SetAttribute("rootRelativePath", "images");
            xdResult.DocumentElement.AppendChild(xImages);

            Utils.ReadDirectoryRecursive(QueryDirInfo, xImages);

            XmlElement xCustomer = xdResult.CreateElement("directory");
            xCustomer.SetAttribute("name", "Customer");
            xCustomer.SetAttribute("rootRelativePath", CustomerImagesFolderRelativePath);
            xdResult.DocumentElement.AppendChild(xCustomer);

            Utils.ReadDirectoryRecursive(_customerDireInfo, xCustomer);

            return xdResult;
        }
    }
}

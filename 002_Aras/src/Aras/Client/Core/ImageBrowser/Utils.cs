/*
 * Static helpers that copy a folder's structure into XML for the viewers. ReadDirectoryRecursive
 * appends a directory element for each subfolder, to any depth, with its name and a slash-joined
 * path from the tree root. ReadDirectoryFiles appends a file element for each image in a single
 * folder, without descending into subfolders. Both return at once when the folder does not exist.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Aras.Client.Core.ImageBrowser
{
    internal class Utils
    {
        private Utils()
        {
        }

        public static void ReadDirectoryRecursive(DirectoryInfo directoryInfo, XmlElement xParentDir)
        {
            if (!directoryInfo.Exists)
            {
                return;
            }

            DirectoryInfo[] subDirs = directoryInfo.GetDirectories();
            foreach (DirectoryInfo subDir in subDirs)
            {
                // A folder whose name begins with an underscore is left out, along with everything
                // below it.
                if (subDir.Name.StartsWith("_", System.StringComparison.OrdinalIgnoreCase)) continue;

                XmlElement xSubDir = xParentDir.OwnerDocument.CreateElement("directory");
                xSubDir.SetAttribute("name", subDir.Name);

                string parentRootRelativePath = xParentDir.GetAttribute("rootRelativePath");
                // A parent without the attribute contributes its own folder name instead. Example:
                // parent path "images" and subfolder "icons" give "images/icons", and its
                // subfolder "small" then gives "images/icons/small".
                if (string.IsNullOrEmpty(parentRootRelativePath))
                {
                    parentRootRelativePath = directoryInfo.Name;
                }
                string rootRelativePath = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", parentRootRelativePath, subDir.Name);
                xSubDir.SetAttribute("rootRelativePath", rootRelativePath);
                xParentDir.AppendChild(xSubDir);
                ReadDirectoryRecursive(subDir, xSubDir);
            }
        }

        public static void ReadDirectoryFiles(DirectoryInfo directoryInfo, XmlElement xDirectory)
        {
            if (!directoryInfo.Exists)
            {
                return;
            }

            var dirFiles = directoryInfo.GetFiles();
            foreach (var fileInfo in dirFiles)
            {
                // Upper-casing makes the match case-insensitive, so "Logo.Jpg" yields ".JPG";
                // files with any other extension, or none, are skipped.
                string ext = fileInfo.Extension.ToUpper(CultureInfo.InvariantCulture);

                if (ext == ".JPEG" ||
                    ext == ".JPG" ||
                    ext == ".GIF" ||
                    ext == ".SVG")
                {
                    XmlElement xFile = xDirectory.OwnerDocument.CreateElement("file");
                    xFile.SetAttribute("name", fileInfo.Name);
                    // Stored upper-case without the dot, for example "JPG"; the length is in
                    // bytes, written with invariant digits.
                    xFile.SetAttribute("extension", ext.Replace(".", string.Empty, System.StringComparison.OrdinalIgnoreCase));
                    xFile.SetAttribute("filelength", Convert.ToString(fileInfo.Length, CultureInfo.InvariantCulture));
                    xDirectory.AppendChild(xFile);
                }
            }
        }
    }
}

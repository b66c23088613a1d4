/*
 * Rejects file paths and file names containing characters outside the allowed set, by throwing
 * InvalidOperationException. Each check joins the runtime's own invalid-character list with a
 * fixed NTFS list. The union is rebuilt on every call.
 */
using System.Linq;
using System.IO;
using System;

namespace Aras.Vault.Server
{
    internal static class FilePathValidation
    {
        private static char[] GetInvalidPathChars()
        {
            // The path set leaves out '/', '\\' and ':', so separators and drive letters pass
            // here.
            return Path.GetInvalidPathChars().Union(InvalidPathNameSymbolsForNTFS).ToArray();
        }

        private static char[] GetInvalidFileNameChars()
        {
            // The file-name set includes the separators and ':', so a name cannot carry directory
            // parts or a drive.
            return Path.GetInvalidFileNameChars().Union(InvalidFileNameSymbolsForNTFS).ToArray();
        }

        private static readonly char[] InvalidFileNameSymbolsForNTFS =
        {
            '>',
            '<',
            '/',
            '\\',
            ':',
            '"',
            '?',
            '|'
        };

        //https://learn.microsoft.com/en-us/windows/win32/fileio/maximum-file-path-limitation?tabs=registry#enable-long-paths-in-windows-10-version-1607-and-later
        private static readonly char[] InvalidPathNameSymbolsForNTFS =
        {
            '>',
            '<',
            '\"',
            '?',
            '|'
        };

        public static void ValidatePath(string path)
        {
            const string lowel = @"\\?\";
            // The long-path prefix is removed first, because its '?' would otherwise fail the
            // check. For example, \\?\C:\v\f.txt is checked as C:\v\f.txt.
            if (!string.IsNullOrEmpty(path) && path.StartsWith(lowel, StringComparison.Ordinal))
            {
                path = path.Remove(0, lowel.Length);
            }

            // A null or empty path, or an empty one left after the prefix is stripped, is rejected
            // as well.
            if (string.IsNullOrEmpty(path) || path.IndexOfAny(GetInvalidPathChars()) != (-1))
            {
                // SECURITY CHECK: Ensures that the current file isn't clandestine from the file system (path traversal {PATH-TRAV})
                throw new InvalidOperationException("File path not valid");
            }
        }

        public static void ValidateFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(GetInvalidFileNameChars()) != (-1))
            {
                // SECURITY CHECK: Ensures that the current file isn't clandestine from file system (path traversal {PATH-TRAV})
                throw new InvalidOperationException("File name not valid");
            }
        }
    }
}

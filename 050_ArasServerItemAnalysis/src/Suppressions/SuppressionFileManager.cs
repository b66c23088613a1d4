/*
 * Reads one suppression file whose path is fixed at construction.
 */
using System.IO;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    /// <summary>
    /// Manage the suppressions file.
    /// </summary>
    internal sealed class SuppressionFileManager : ISuppressionContentManager
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="baseFolderPath">Absolute path of suppressions files host folder.</param>
        /// <param name="suppressionFileName">Suppression file name</param>
        public SuppressionFileManager(string baseFolderPath, string suppressionFileName)
        {
            // If the file name is already rooted, such as a full path from a directory listing,
            // Path.Combine returns it unchanged.
            _suppressionFilePath = Path.Combine(baseFolderPath, suppressionFileName);
        }

        #endregion

        #region Export methods

        public string ReadSuppressionXmlContents()
        {
            // A missing file is read as empty content rather than raising an error.
            if (string.IsNullOrEmpty(_suppressionFilePath) || !File.Exists(_suppressionFilePath))
            {
                return string.Empty;
            }

            using (StreamReader ss = new StreamReader(_suppressionFilePath))
            {
                // Each call rereads the whole file, so changes to the file show up on the next
                // read.
                return ss.ReadToEnd();
            }
        }

        #endregion
        #region State

        private readonly string _suppressionFilePath;

        #endregion
    }
}

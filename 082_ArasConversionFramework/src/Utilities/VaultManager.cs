using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aras.ConversionFramework.Exceptions;
using Aras.IOM;
using Aras.IOME;

namespace Aras.ConversionFramework.Utilities
{
    /// <summary>
    /// Represents the low-level manager to perform Vault operations.
    /// </summary>
    public class VaultManager : IDisposable
    {
        #region Private fields

        private readonly Innovator _innovator;
        private readonly IServerConnection _serverConnection;
        private readonly string _tempFolder;

        #endregion

        #region Delegates

        /// <summary>
        /// Defines a handler that retrieves a file type id when a file is uploading.
        /// </summary>
        /// <param name="file">The file to be uploaded.</param>
        /// <returns>The file type id of the file to be uploaded, or null if a default file type id should be used.</returns>
        internal delegate string GetFileTypeIdHandler(FileInfo file);

        #endregion

        #region Properties

        /// <summary>
        /// Consulted once per file during upload. A null or empty id leaves file_type unset on the
        /// new File item.
        /// </summary>
        internal GetFileTypeIdHandler GetFileTypeId { private get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The temp folder is where downloads are written and where their paths are built. Neither
        /// argument is checked here.
        /// </summary>
        public VaultManager(IServerConnection serverConnection, string tempFolder)
        {
            _serverConnection = serverConnection;
            _innovator = IomFactory.CreateInnovator(_serverConnection);
            _tempFolder = tempFolder;
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Subclasses release their resources by overriding Dispose(bool). The base version does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads a list of file info with specified file ids.
        /// </summary>
        /// <param name="fileIds">The list of file ids.</param>
        /// <returns>The dictionary which contains file id as a key and FileInfo of the downloaded file as a value.</returns>
        public IDictionary<string, FileInfo> DownloadFiles(IList<string> fileIds)
        {
            if (fileIds == null)
            {
                throw new ArgumentNullException(nameof(fileIds));
            }

            Item loadableFiles = _innovator.newItem();
            loadableFiles.loadAML("<Item type='File' action='get' select='id,filename'><Relationships>" +
                                  "<Item type='Located' select='id,related_id,file_version' action='get'>" +
                                  "<related_id><Item type='Vault' select='id,vault_url' action='get'></Item></related_id>" +
                                  "</Item></Relationships></Item>");

            // Duplicate ids are dropped so each file is requested once, e.g. ["a","b","a"] gives
            // "a,b".
            string fileIdList = string.Join(",", fileIds.Distinct().ToArray());

            var result = new Dictionary<string, FileInfo>();
            // An empty list, or one holding only empty ids, returns an empty dictionary without
            // calling the server.
            if (string.IsNullOrEmpty(fileIdList))
            {
                return result;
            }

            // The idlist attribute limits the get to exactly these ids.
            loadableFiles.setAttribute("idlist", fileIdList);
            Item loadedItems = loadableFiles.apply();

            if (loadedItems.isError())
            {
                throw new ItemErrorException(loadedItems);
            }

            // Disposed when the method returns, after the loop has read the download reports.
            using var checkoutManager = new CheckoutManager(loadedItems, CheckoutManagerFlags.DOWNLOADING_FILES);

            const string CheckOutThreadsCount = "ARAS_CONVERSION_VAULTMANAGER_DOWNLOAD_THREADS";
            const int defaultThreadsCount = 4;

            // The environment variable overrides the thread count. If it is missing or not an
            // integer, 4 is used; "8" gives 8. Any value that parses is passed on unchanged.
            if (!int.TryParse(Environment.GetEnvironmentVariable(CheckOutThreadsCount), out int threadsCount))
            {
                threadsCount = defaultThreadsCount;
            }

            Hashtable downloadCheckReports = checkoutManager.DownloadFiles(_tempFolder, threadsCount);

            for(int i = 0; i < loadedItems.getItemCount(); i++)
            {
                Item file = loadedItems.getItemByIndex(i);
                string id = file.getID();
                // The reports are keyed by file id.
                var checkoutResult = (DownloadResult)downloadCheckReports[id];
                Item item = checkoutResult.Result;

                // The local path is the temp folder plus the filename from the download result.
                string tempFilePath = Path.Combine(_tempFolder, item.getProperty("filename"));

                // Keys come from the server response, not the input list. Add throws if an id
                // repeats.
                result.Add(file.getID(), new FileInfo(tempFilePath));
            }

            return result;
        }

        /// <summary>
        /// Uploads a list of files.
        /// </summary>
        /// <param name="listOfFileForUpload">The list of files for uploading.</param>
        /// <returns>The dictionary which contains <see cref="FileInfo"/> as a key and uploaded file id as a value.</returns>
        public virtual IDictionary<FileInfo, string> UploadFiles(IList<FileInfo> listOfFileForUpload)
        {
            if (listOfFileForUpload == null)
            {
                throw new ArgumentNullException(nameof(listOfFileForUpload));
            }

            IDictionary<FileInfo, string> result = new Dictionary<FileInfo, string>();

            // Each file is uploaded in its own request, in list order. An error throws at that
            // file, and files already applied are not removed.
            foreach (FileInfo file in listOfFileForUpload)
            {
                Item newFileItem = _innovator.newItem("File", "add");
                newFileItem.setProperty("filename", file.Name);

                if (GetFileTypeId != null)
                {
                    string fileTypeId = GetFileTypeId(file);
                    if (!string.IsNullOrEmpty(fileTypeId))
                    {
                        newFileItem.setProperty("file_type", fileTypeId);    
                    }
                }

                newFileItem.attachPhysicalFile(file.FullName);

                Item uploadedItem = newFileItem.apply();

                if (uploadedItem.isError())
                {
                    throw new ItemErrorException(uploadedItem);
                }

                // FileInfo compares by reference, so callers must look up with the same instances.
                // The same instance listed twice keeps the last id.
                result[file] = uploadedItem.getID();
            }

            return result;
        }

        /// <summary>
        /// Override hook for subclasses. The base has nothing to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}

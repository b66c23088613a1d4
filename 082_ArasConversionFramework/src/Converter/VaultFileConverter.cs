/*
 * Runs a conversion as a fixed pipeline: downloads the task's files from the vault into the
 * context's temp folder, passes them to the subclass's Convert overload, uploads every file it
 * returns, and pairs each new file id with the kind the subclass assigns. Subclasses may also
 * override which ids are fetched and each upload's file type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aras.ConversionFramework.Utilities;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Represents a converter which loads a files from Vault, converts it and loads to Vault.
    /// </summary>
    public abstract class VaultFileConverter : IConverter
    {
        #region Abstract methods

        /// <summary>
        /// Receives downloaded files keyed by file id; any file returned here gets uploaded.
        /// </summary>
        protected abstract IList<FileInfo> Convert(IDictionary<string, FileInfo> filePaths);

        protected abstract string GetFileKind(FileInfo file);

        protected abstract void Dispose(bool disposing);

        #endregion

        #region Properties

        /// <summary>
        /// Set at the start of the public Convert, so the hooks can read it only during that call.
        /// </summary>
        protected ConversionContext Context { get; private set; }

        #endregion

        #region Inherited methods

        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            IList<FileConversionResult> result = new List<FileConversionResult>();

            using (var vaultManager = new VaultManager(context.Connection, context.ConversionTempFolder))
            {
                IDictionary<string, FileInfo> filePaths = vaultManager.DownloadFiles(GetFileIds());

                IList<FileInfo> convertedFiles = Convert(filePaths);

                // The default hook returns null, which leaves the uploaded file's type unset.
                vaultManager.GetFileTypeId = GetFileTypeId;
                IDictionary<FileInfo, string> uploadResult = vaultManager.UploadFiles(convertedFiles);

                foreach (FileInfo convertedFile in convertedFiles)
                {
                    // The lookup uses the same FileInfo instances, because FileInfo compares by
                    // reference.
                    string uploadedFileId = uploadResult[convertedFile];
                    string kind = GetFileKind(convertedFile);

                    result.Add(new FileConversionResult(uploadedFileId, kind));
                }
            }

            return result;
        }

        protected virtual string GetFileTypeId(FileInfo file)
        {
            return null;
        }

        protected virtual IList<string> GetFileIds()
        {
            return new List<string>() { Context.ConversionTask.FileID };
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

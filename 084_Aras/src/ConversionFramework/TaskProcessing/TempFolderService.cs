using Microsoft.Extensions.Options;
using System;
using System.IO;

namespace Aras.ConversionFramework.TaskProcessing
{
    /// <summary>
    /// Gives each task a new folder under the configured TempDirectory, or under the system temp
    /// folder when none is set.
    /// </summary>
    internal class TempFolderService : ITempFolderService
    {
        private readonly string _tempDirectory;

        public TempFolderService(IOptions<ConversionServiceOptions> options)
        {
            var tempDirectory = options.Value.TempDirectory;
            _tempDirectory = string.IsNullOrEmpty(tempDirectory) ? Path.GetTempPath() : tempDirectory;
        }

        public string GetUniqueFolderName(string taskId)
        {
            return Path.Combine(_tempDirectory, taskId + "_" + Guid.NewGuid().ToString("N"));
        }
    }
}

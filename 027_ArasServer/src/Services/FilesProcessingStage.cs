using Aras.Core;
using Aras.Core.ExtensibleFiles;
using Aras.IO.Storage.FileNaming.Models;
using Aras.IO.Storage.FileNaming.NamingStrategies;
using Aras.Server.Consts;
using Aras.Server.Core;
using Microsoft.Extensions.Caching.Memory;
using IOM;

namespace Aras.Server.Services
{
    /// <summary>
    /// The stages are cumulative and ordered, so a higher value means every earlier step has
    /// finished.
    /// </summary>
    internal enum FilesProcessingStage
    {
        NoFilesProcessed = 0,
        FilesCloned = 1,
        FilesClonedAndDeleted = 2,
        FilesClonedDeletedAndFilesAddConfirmed = 3
    }
}

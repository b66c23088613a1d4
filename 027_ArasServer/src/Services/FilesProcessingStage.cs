/*
 * Ordered stages of file processing, each value adding one step to the previous: clone, then
 * delete, then confirm adds.
 */
using Aras.Server.Core;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Server.Services
{
    internal enum FilesProcessingStage
    {
        NoFilesProcessed = 0,
        FilesCloned = 1,
        FilesClonedAndDeleted = 2,
        FilesClonedDeletedAndFilesAddConfirmed = 3
    }
}

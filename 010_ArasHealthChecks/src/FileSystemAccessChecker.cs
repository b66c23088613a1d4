/*
 * Probes file-system permissions by really opening streams and returns false only on
 * UnauthorizedAccessException; other exceptions, such as one for a missing path, propagate to the
 * caller.
 */
namespace Aras.HealthChecks;

internal class FileSystemAccessChecker : IFileSystemAccessChecker
{
    public bool HasAccessToReadFile(string filePath)
    {
        try
        {
            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        }
        catch (UnauthorizedAccessException e)
        {
            return false;
        }

        return true;
    }

    public bool HasAccessToWriteToFolder(string folderPath)
    {
        try
        {
            // Creates a randomly named file with a one-byte buffer; DeleteOnClose removes it when
            // the stream is disposed, so the probe leaves no file behind.
            using var fileStream = new FileStream(Path.Join(folderPath, Path.GetRandomFileName()), FileMode.Create,
                FileAccess.Write, FileShare.None,
                1, FileOptions.DeleteOnClose);
        }
        catch (UnauthorizedAccessException e)
        {
            return false;
        }

        return true;
    }
}

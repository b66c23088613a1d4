/*
 * Permission probes that the file health checks receive through dependency injection.
 */
namespace Aras.HealthChecks;

internal interface IFileSystemAccessChecker
{
    bool HasAccessToReadFile(string filePath);
    bool HasAccessToWriteToFolder(string folderPath);
}

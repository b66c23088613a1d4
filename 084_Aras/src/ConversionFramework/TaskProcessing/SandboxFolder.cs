using System;
using System.IO;

namespace Aras.ConversionFramework.TaskProcessing
{
    /// <summary>
    /// Creates the task's folder and deletes it with its content on dispose. With relaxed
    /// deletion, a folder that cannot be deleted is left behind instead of failing the task.
    /// </summary>
    internal sealed class SandboxFolder : IDisposable
    {
        private readonly string _path;
        private readonly bool _isRelaxDeletion;

        public SandboxFolder(string path, bool isRelaxDeletion)
        {
            _path = path;
            _isRelaxDeletion = isRelaxDeletion;
            Directory.CreateDirectory(path);
        }

        public void Dispose()
        {
            try
            {
                if (Directory.Exists(_path))
                {
                    Directory.Delete(_path, true);
                }
            }
            catch (Exception ex) when (_isRelaxDeletion && (ex is IOException || ex is UnauthorizedAccessException))
            {
            }
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Aras.IOM;

namespace Aras.IOME
{
    public enum CheckoutManagerFlags
    {
        DOWNLOADING_FILES,
    }

    /// <summary>The outcome of one file's download: the File item it was read for.</summary>
    public class DownloadResult
    {
        internal DownloadResult(Item result)
        {
            Result = result;
        }

        public Item Result { get; }
    }

    /// <summary>
    /// Downloads the files of File items from their vault into a folder, several at a time, each
    /// under its filename, through the items' connection and its default vault URL type.
    /// </summary>
    public class CheckoutManager : IDisposable
    {
        private readonly Item _files;

        public CheckoutManager(Item files, CheckoutManagerFlags flags)
        {
            _files = files;
        }

        /// <summary>The download results keyed by file id; a failed download throws.</summary>
        public Hashtable DownloadFiles(string targetFolder, int threadsCount)
        {
            var results = Hashtable.Synchronized(new Hashtable());
            var files = Enumerable.Range(0, _files.getItemCount()).Select(_files.getItemByIndex).ToList();
            Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, threadsCount) }, file =>
            {
                var connection = (ServerConnectionBase)file.getInnovator().getConnection();
                string url = connection.getFileUrl(file.getID(), UrlType.DirectedVaultReadUrl, connection.DefaultVaultUrlType);
                using var response = connection.Send(HttpMethod.Get, new Uri(url), null, null, true);
                response.EnsureSuccessStatusCode();
                using (var target = File.Create(Path.Combine(targetFolder, file.getProperty("filename"))))
                {
                    response.Content.CopyTo(target, null, default);
                }
                results[file.getID()] = new DownloadResult(file);
            });
            return results;
        }

        public void Dispose()
        {
        }
    }
}

namespace Aras
{
    /// <summary>
    /// The file a download token is asked for or checked against.
    /// </summary>
    internal class FileDownloadParameters
    {
        public string fileId { get; set; }
        public string dbName { get; set; }
    }
}

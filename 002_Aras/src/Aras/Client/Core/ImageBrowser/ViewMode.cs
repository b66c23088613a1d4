/*
 * Selects which stylesheet DirectoryFilesViewer applies to the file listing.
 */
namespace Aras.Client.Core.ImageBrowser
{
    public enum ViewMode
    {
        Details,
        Icons
    }
}

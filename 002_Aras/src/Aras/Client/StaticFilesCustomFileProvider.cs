using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;
using System.Linq;

namespace Aras.Client
{
    // Overwrites GetFileInfo, because we there is no way to change static file response during StaticFileMiddleware execution or by overwriting StaticFileOptions
    // GetFileInfo - Provide access to the file within the file provider
    // https://web.archive.org/web/20231130204400/https://learn.microsoft.com/en-us/aspnet/core/fundamentals/file-providers
    internal class StaticFilesCustomFileProvider : IFileProvider
    {
        /// <summary>
        /// Wraps another file provider and hides paths on the deny list, so static file middleware
        /// answers them as not found.
        /// </summary>
        private IFileProvider _provider;
        private IStaticFilesAccessConfiguration _staticFilesAccessConfiguration;

        public StaticFilesCustomFileProvider(IFileProvider fileProvider, IStaticFilesAccessConfiguration staticFilesAccessConfiguration)
        {
            _staticFilesAccessConfiguration = staticFilesAccessConfiguration;
            _provider = fileProvider;
        }

        // Provide access to the file within the file provider
        public IFileInfo GetFileInfo(string subpath)
        {
            // A denied path yields a NotFoundFileInfo, which the static file middleware treats as
            // a missing file rather than a forbidden one.
            if (!IsPathAllowed(subpath))
            {
                IFileInfo notFoundFile = new NotFoundFileInfo(subpath);
                return notFoundFile;
            }

            return _provider.GetFileInfo(subpath);
        }

        private bool IsPathAllowed(string path)
        {
            var currentStaticPath = new PathString(path);

            // Matching is by whole path segments and ignores case, so a deny entry /config blocks
            // /Config/a.xml but not /configuration.
            return !_staticFilesAccessConfiguration.StaticPathAccessList[StaticFileAccessAction.Deny]
                .Any(s => currentStaticPath.StartsWithSegments(s, System.StringComparison.OrdinalIgnoreCase));
        }

        // Listing subordinate contents, when the subpath points at a directory
        public IDirectoryContents GetDirectoryContents(string subpath)
        {
            // Directory listings and change watching are passed straight through; only GetFileInfo
            // applies the deny list.
            return _provider.GetDirectoryContents(subpath);
        }

        // Detect changes made to all files in the client
        public IChangeToken Watch(string filter)
        {
            return _provider.Watch(filter);
        }
    }
}

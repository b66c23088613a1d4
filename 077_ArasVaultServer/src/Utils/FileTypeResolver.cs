/*
 * Resolves the content types of a file through a chain of strategies. Each strategy receives the
 * context and the previous strategy's result. The factory chains regular-expression matching on
 * the server's file types, with a fallback strategy after it. FileTypeInfoCache serves those file
 * types from memory. Once the flush interval has passed, it returns the cached list and refreshes
 * in the background.
 */
using System.Text.RegularExpressions;
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Server.Core;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Vault.Server.Utils
{
    /// <summary>What a file type is resolved from: its name, a file type the user chose, its content.</summary>
    internal class FileTypeResolverContext
    {
        public string FileName { get; set; }
        public string UserDefinedFileTypeId { get; set; }
        /// <summary>
        /// The content stream is supplied through a delegate, so a strategy opens it only when it
        /// needs it.
        /// </summary>
        public Func<Task<Stream>> GetFileStream { get; set; }
    }

    /// <summary>One step of the resolution; it hands on what earlier steps resolved.</summary>
    internal interface IFileTypeResolverStrategy
    {
        /// <summary>
        /// resolvedContentTypes is null for the first strategy; the returned array is what the next
        /// strategy receives.
        /// </summary>
        Task<ContentTypeInfo[]> GetContentTypeInfos(FileTypeResolverContext resolverContext, ContentTypeInfo[] resolvedContentTypes);
    }

    internal interface IFileTypeResolver
    {
        Task<ContentTypeInfo[]> Resolve(FileTypeResolverContext resolverContext);
    }

    internal interface IFileTypeResolverFactory
    {
        IFileTypeResolver Create(Uri innovatorServerUrl, IMemoryCache cache, VaultServerOptions options, IRequestSender requestSender,
            string dbName, IEnumerable<KeyValuePair<string, string>> headers, IHttpRequestService httpRequestService, ILogger logger);
    }

    /// <summary>A FileType of the server that is matched by a regular expression on the extension.</summary>
    internal class RegularExpressionFileTypeInfo
    {
        public RegularExpressionFileTypeInfo(string fileTypeId, int priority, string mimeType, DateTime modifiedOn, Regex regularExpression)
        {
            FileTypeId = fileTypeId;
            Priority = priority;
            MimeType = mimeType;
            ModifiedOn = modifiedOn;
            RegularExpression = regularExpression;
        }

        public string FileTypeId { get; }
        public int Priority { get; }
        public string MimeType { get; }
        public DateTime ModifiedOn { get; }
        public Regex RegularExpression { get; }
    }

    internal interface IFileTypeInfoCache<T>
    {
        /// <summary>
        /// getLastUpdateDate reports the server's last change to file types; loadFileTypes fetches
        /// the full list.
        /// </summary>
        Task<IReadOnlyCollection<T>> GetCachedFileTypes(string cacheKey, Func<Task<DateTime>> getLastUpdateDate, Func<Task<IReadOnlyCollection<T>>> loadFileTypes);
    }

    internal interface ICacheValidationBroker
    {
        /// <summary>
        /// FileTypeInfoCache calls this without awaiting it, and each call passes its cache key.
        /// </summary>
        void RunValidationProcessOnceAsync(string cacheValidationKey, Func<Task> validateCacheHandler);
    }

    /// <summary>
    /// Runs the strategies in order, each one seeing what the earlier ones resolved.
    /// </summary>
    internal class FileTypeResolver : IFileTypeResolver
    {
        private readonly IFileTypeResolverStrategy[] _strategies;

        public FileTypeResolver(params IFileTypeResolverStrategy[] strategies) => _strategies = strategies;

        public async Task<ContentTypeInfo[]> Resolve(FileTypeResolverContext resolverContext)
        {
            // With no strategies, Resolve returns null; otherwise the last strategy's result is
            // returned, whatever the earlier ones found.
            ContentTypeInfo[] resolved = null;
            foreach (var strategy in _strategies)
            {
                resolved = await strategy.GetContentTypeInfos(resolverContext, resolved);
            }

            return resolved;
        }
    }

    /// <summary>
    /// The server's regular-expression file types first, then the octet-stream fallback.
    /// </summary>
    internal class FileTypeResolverFactory : IFileTypeResolverFactory
    {
        public IFileTypeResolver Create(Uri innovatorServerUrl, IMemoryCache cache, VaultServerOptions options, IRequestSender requestSender,
            string dbName, IEnumerable<KeyValuePair<string, string>> headers, IHttpRequestService httpRequestService, ILogger logger)
        {
            // CacheFlushInterval is in seconds, so 300 means entries are checked after five
            // minutes.
            var fileTypeInfoCache = new FileTypeInfoCache<RegularExpressionFileTypeInfo>(
                cache, TimeSpan.FromSeconds(options.CacheFlushInterval), new CacheValidationBroker(new InprocLocker(), logger));
            // Order matters: the fallback comes last, so it sees what the regular-expression
            // strategy resolved.
            return new FileTypeResolver(
                new RegularExpressionFileTypeResolverStrategy(innovatorServerUrl, requestSender, dbName, headers, httpRequestService, fileTypeInfoCache),
                new NotRecognizedFileTypeResolverStrategy());
        }
    }

    /// <summary>
    /// Keeps the file types in memory; once the flush interval has passed, one background check
    /// compares the server's last change with the cached one and reloads when it is newer.
    /// </summary>
    internal class FileTypeInfoCache<T> : IFileTypeInfoCache<T>
    {
        private readonly IMemoryCache _cache;
        private readonly TimeSpan _flushInterval;
        private readonly ICacheValidationBroker _validationBroker;

        public FileTypeInfoCache(IMemoryCache cache, TimeSpan flushInterval, ICacheValidationBroker validationBroker)
        {
            _cache = cache;
            _flushInterval = flushInterval;
            _validationBroker = validationBroker;
        }

        /// <summary>
        /// LastUpdate is the server's change date when the list was loaded; LoadedAt is the UTC
        /// time the entry was stored and starts the flush interval.
        /// </summary>
        private sealed record Entry(IReadOnlyCollection<T> FileTypes, DateTime LastUpdate, DateTime LoadedAt);

        public async Task<IReadOnlyCollection<T>> GetCachedFileTypes(string cacheKey, Func<Task<DateTime>> getLastUpdateDate, Func<Task<IReadOnlyCollection<T>>> loadFileTypes)
        {
            // On a miss the caller waits for both the load and the date, and the entry is stored
            // with no expiration set here.
            if (_cache.Get(cacheKey) is not Entry entry)
            {
                entry = new Entry(await loadFileTypes(), await getLastUpdateDate(), DateTime.UtcNow);
                _cache.Set(cacheKey, entry);
                return entry.FileTypes;
            }

            // With a 300-second interval and an entry loaded 301 seconds ago, a check starts, but
            // this call still returns the cached list.
            if (DateTime.UtcNow - entry.LoadedAt >= _flushInterval)
            {
                _validationBroker.RunValidationProcessOnceAsync(cacheKey, async () =>
                {
                    var lastUpdate = await getLastUpdateDate();
                    // The list is reloaded only when the server date is strictly later. Otherwise
                    // the old list is kept, and the new LoadedAt restarts the interval.
                    var fileTypes = lastUpdate > entry.LastUpdate ? await loadFileTypes() : entry.FileTypes;
                    _cache.Set(cacheKey, new Entry(fileTypes, lastUpdate, DateTime.UtcNow));
                });
            }

            return entry.FileTypes;
        }
    }
}

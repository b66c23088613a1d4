/*
 * Hands out localizers that all share one resource manager and one cache, so strings loaded for a
 * culture by any localizer are reused by the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Extensions.Localization;

namespace Aras.OAuth.Server
{
    internal class XmlStringLocalizerFactory : IStringLocalizerFactory
    {
        private readonly IResourceManager _resourceManager;

        private readonly ConcurrentDictionary<string, IList<LocalizedResourceData>> _cache;

        public XmlStringLocalizerFactory(IResourceManager resourceManager, ConcurrentDictionary<string, IList<LocalizedResourceData>> cache)
        {
            _resourceManager = resourceManager;
            _cache = cache;
        }

        /// <summary>
        /// The resource type, base name and location are not used, so every localizer sees the same
        /// resource set whichever class asks for it.
        /// </summary>
        public IStringLocalizer Create(Type resourceSource)
        {
            return new XmlStringLocalizer(_resourceManager, _cache);
        }

        public IStringLocalizer Create(string baseName, string location)
        {
            return new XmlStringLocalizer(_resourceManager, _cache);
        }
    }
}

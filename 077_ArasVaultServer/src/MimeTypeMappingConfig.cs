/*
 * Turns the configured MIME type collection into a read-only lookup from a MIME type value to the
 * headers configured for it. Plugins receive it through IMimeTypeMappingConfiguration.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Aras.Vault.Core;
using Aras.Vault.Server.Plugins.Abstractions;

namespace Aras.Vault.Server
{
    internal class MimeTypeMappingConfig : IMimeTypeMappingConfiguration
    {
        public IReadOnlyDictionary<string, IReadOnlyCollection<MimeTypeHeader>> MimeTypeHeaders { get; }

        public MimeTypeMappingConfig(MimeTypeModuleConfigurationSection configSection)
        {
            var mimeTypeHeaders = new Dictionary<string, IReadOnlyCollection<MimeTypeHeader>>();
            foreach (MimeType mimeType in configSection.MimeTypeCollection)
            {
                var headersNew = new List<MimeTypeHeader>();
                foreach (Header header in mimeType.Headers)
                {
                    headersNew.Add(new MimeTypeHeader(header.Name, header.Value));
                }

                // MIME types with no headers are left out, so a lookup miss and "no extra headers"
                // mean the same thing.
                if (headersNew.Count > 0)
                {
                    // Dictionary.Add throws if the same MIME value appears twice with headers.
                    // Keys compare case-sensitively.
                    mimeTypeHeaders.Add(mimeType.Value, new ReadOnlyCollection<MimeTypeHeader>(headersNew));
                }
            }
            MimeTypeHeaders = mimeTypeHeaders;
        }
    }
}

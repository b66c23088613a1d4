/*
 * Reads the caching settings from an optional XML element and keeps the raw strings, converting
 * them only when a property is read. A missing element or attribute falls back to "true" for
 * moduleEnabled and "std" for filesRevision. Bad values therefore throw on the first property
 * read, not in the constructor.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Aras.Client
{
    public class CachingModuleConfiguration
    {
        private readonly string _moduleEnabled;
        private readonly string _filesRevision;

        public CachingModuleConfiguration(XmlNode node)
        {
            _moduleEnabled = node?.Attributes?["moduleEnabled"]?.Value ?? "true";
            _filesRevision = node?.Attributes?["filesRevision"]?.Value ?? "std";
        }

        public bool ModuleEnabled
        {
            get
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException for anything else, for example "1" or "yes".
                return Convert.ToBoolean(_moduleEnabled, CultureInfo.InvariantCulture);
            }
        }

        public string FilesRevision
        {
            get
            {
                var filesRevisionValue = Convert.ToString(_filesRevision, CultureInfo.InvariantCulture);
                // The check runs on every read, so a value such as "v2/x" throws ArgumentException
                // each time the property is accessed.
                ValidateFilesRevisionValue(filesRevisionValue);

                return filesRevisionValue;
            }
        }

        private static void ValidateFilesRevisionValue(string value)
        {
            const string exceptionMessage = "Characters '/' and '\\' are prohibited in filesRevision value";
            if (value.IndexOf('/', StringComparison.InvariantCulture) > -1
                || value.IndexOf('\\', StringComparison.InvariantCulture) > -1)
                throw new ArgumentException(exceptionMessage);
        }
    }
}

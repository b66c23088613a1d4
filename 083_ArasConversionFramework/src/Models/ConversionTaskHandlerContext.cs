/*
 * Immutable data holding the user name and database a handler works under and whether non-blocking
 * mode is on, along with a constant property name for it.
 */
namespace Aras.ConversionFramework.Models
{
    public sealed class ConversionTaskHandleContext
    {
        public const string PropertyName = "conversion_context";

        public ConversionTaskHandleCredentials Credentials { get; }

        public bool EnableNonblockingMode { get; }

        public ConversionTaskHandleContext(ConversionTaskHandleCredentials credentials, bool enableNonblockingMode)
        {
            Credentials = credentials;
            EnableNonblockingMode = enableNonblockingMode;
        }
    }

    public sealed class ConversionTaskHandleCredentials
    {
        public string UserName { get; }

        public string Database { get; }

        public ConversionTaskHandleCredentials(string userName, string database)
        {
            UserName = userName;
            Database = database;
        }
    }
}

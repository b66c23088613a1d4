/*
 * Settings for the conversion service; KeepAliveRequests starts as a new object rather than null.
 */
namespace Aras.ConversionFramework
{
    internal class ConversionServiceOptions
    {
        public string TempDirectory { get; set; }

        public int MaxConversionTaskExecuting { get; set; }

        public KeepAliveRequestsOptions KeepAliveRequests { get; set; } = new KeepAliveRequestsOptions();
    }
}

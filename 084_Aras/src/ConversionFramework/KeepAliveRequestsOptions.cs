namespace Aras.ConversionFramework
{
    /// <summary>
    /// The "KeepAliveRequests" options: whether the service pings itself and how often.
    /// </summary>
    internal class KeepAliveRequestsOptions
    {
        public bool? Enabled { get; set; }

        public double? IntervalSeconds { get; set; }
    }
}

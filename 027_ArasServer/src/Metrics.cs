namespace Aras.Server
{
    /// <summary>
    /// The server's meter: named after this assembly, the entry assembly whose name the
    /// configurable web services' meter takes too.
    /// </summary>
    internal static class Metrics
    {
        internal static readonly string MeterName = typeof(Metrics).Assembly.GetName().Name;
    }
}

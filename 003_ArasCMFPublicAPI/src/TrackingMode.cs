namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// How a bound element follows its item's versions; members are named by the values stored in tracking_mode
    /// (none of them is named by the code that reads it).
    /// </summary>
    internal enum TrackingMode
    {
    }
}

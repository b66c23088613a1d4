namespace Aras.Server.Core
{
    /// <summary>
    /// The corporate time zone from the CorporateTimeZone variable, "UNDEFINED_TIMEZONE_NAME" when
    /// it is unset or unknown.
    /// </summary>
    public interface ICorporateTimeZoneProvider
    {
        string GetCorporateTimeZone();

        string GetCorporateTimeZone(string defaultValue);
    }
}

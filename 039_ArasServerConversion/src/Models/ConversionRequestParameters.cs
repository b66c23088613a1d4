namespace Aras.Server.Conversion.Models;
/// <summary>
/// Sealed and immutable; the values are stored unchecked, so an empty UrlPattern or null names
/// reach consumers as given.
/// </summary>
public sealed class ConversionRequestParameters
{
    public ConversionRequestParameters(
      string urlPattern,
      string userName,
      string dbName) {
        this.UrlPattern = urlPattern;
        this.UserName = userName;
        this.DbName = dbName;
    }

    /// <summary>
    /// Returns the URL pattern
    /// </summary>
    public string UrlPattern { get; }
    /// <summary>
    /// Returns name of the user sent that asks for conversion
    /// </summary>
    public string UserName { get; }
    /// <summary>
    /// Returns name of the database whick contains items that should be converted
    /// </summary>
    public string DbName { get; }
}

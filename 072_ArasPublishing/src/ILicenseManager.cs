/*
 * Interface with two operations, each taking a feature name and returning a string.
 */
namespace Aras.Publishing
{
    public interface ILicenseManager
    {
        string ConsumeLicense(string featureName);
        string GetLicenseData(string featureName);
    }
}

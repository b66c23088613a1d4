namespace Aras.Server.Licensing
{
	/// <summary>
	/// The server's feature licences. ConsumeLicense throws an InnovatorServerException when the
	/// feature is not licensed.
	/// </summary>
	public interface ILicenseManager
	{
		string ConsumeLicense(string featureName);
	}
}

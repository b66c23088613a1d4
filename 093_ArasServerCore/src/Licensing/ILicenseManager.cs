namespace Aras.Server.Licensing
{
	/// <summary>
	/// The server's feature licences. ConsumeLicense throws an InnovatorServerException when the
	/// feature is not licensed.
	/// </summary>
	public interface ILicenseManager
	{
		string ConsumeLicense(string featureName);

		/// <summary>This server's details, for the licence a feature licence is made for.</summary>
		string GetServerInfo();

		/// <summary>The licensed features.</summary>
		string GetFeatureTree();

		void UpdateFeatureTree(string encryptedFeatureTree);

		void ImportFeatureLicense(string encryptedFeatureLicense);
	}
}

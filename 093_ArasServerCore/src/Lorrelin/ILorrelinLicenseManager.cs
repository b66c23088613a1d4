namespace Aras.Server.LORRELIN
{
	/// <summary>Whether the social collaboration feature is licensed.</summary>
	public interface ILorrelinLicenseManager
	{
		LorrelinLicenseInfo GetLicenseInfo();
	}
}

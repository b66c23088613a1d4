namespace Aras.Server.Core
{
	/// <summary>
	/// The product licence. Validate throws when the licence does not allow the server to work.
	/// </summary>
	public interface IFrameworkLicense
	{
		void Validate();
	}
}

namespace Aras.Server.Core
{
	/// <summary>
	/// Sets up the session's locale and time zone context for the current request.
	/// </summary>
	public interface ISessionI18nContextInitializer
	{
		void Initialize();
	}
}

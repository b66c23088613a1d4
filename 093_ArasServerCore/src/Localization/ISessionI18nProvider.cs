namespace Aras.Server.Core
{
    /// <summary>
    /// The i18n context of the current request, null before it is initialized.
    /// </summary>
    public interface ISessionI18nProvider
    {
        ISessionI18nContext GetSessionI18nContext();
    }
}

namespace Aras.Server.Core
{
    /// <summary>
    /// A named lock that is taken only when free.
    /// </summary>
    internal interface ILocker
    {
        object TryGetLock(string key, ref bool lockTaken);

        void ReleaseLock(object lockObject);
    }
}

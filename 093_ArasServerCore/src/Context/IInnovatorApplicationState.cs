namespace Aras.Server.Core
{
    /// <summary>
    /// State shared by all requests of the application; Lock and Unlock guard a read-then-write.
    /// </summary>
    public interface IInnovatorApplicationState
    {
        object this[string key] { get; set; }

        void Lock();

        void Unlock();
    }
}

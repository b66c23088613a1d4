namespace Aras.Server.Core
{
    /// <summary>
    /// The user's session state; a missing key reads null.
    /// </summary>
    public interface IInnovatorSession
    {
        object this[string key] { get; set; }

        string ArasSessionId { get; set; }

        /// <summary>Runs the callback, then clears the session, even when the callback throws.</summary>
        System.Threading.Tasks.Task Abandon(System.Action callback);
    }
}

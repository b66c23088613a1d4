namespace Aras.Server.Core
{
    /// <summary>The users through the server cache.</summary>
    internal interface ICacheInnovatorUser
    {
        /// <summary>The user with that id; null when there is none.</summary>
        InnovatorUserInfo GetUser(string userId);
    }
}

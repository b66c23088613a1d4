namespace Aras.Server.Core
{
    /// <summary>
    /// A value held by the server cache; a change to any of these item ids drops it.
    /// </summary>
    public interface ICacheable
    {
        string[] GetGuidsItemDependsOn();
    }
}

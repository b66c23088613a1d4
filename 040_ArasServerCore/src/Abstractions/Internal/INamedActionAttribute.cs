namespace Aras.Server.Core.Abstractions.Internal
{
    /// <summary>
    /// Names the action a class handles and the kind of that action (Item, Relationship, Soap).
    /// </summary>
    public interface INamedActionAttribute
    {
        string ActionName { get; }
        string ActionType { get; }
    }
}

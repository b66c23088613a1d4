namespace Aras.Server.Core
{
    /// <summary>How an item type stores its items: its own table, an outside source, or the union of other types.</summary>
    public enum ImplementationType
    {
        Table,
        Federated,
        Polymorphic,
    }
}

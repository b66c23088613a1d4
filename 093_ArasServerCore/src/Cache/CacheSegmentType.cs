namespace Aras.Server.Core
{
    /// <summary>
    /// The segments the server cache is split into; each has its own store and invalidation broker.
    /// Values run 0..n-1, since brokers and segment names are indexed by them.
    /// </summary>
    public enum CacheSegmentType
    {
        Item,
        Generic,
        Session,
        DB,
        EntireCache,
        Extension,
        Global,
        Memory,
        Metadata,
        Process,
        Relationships,
        Server,
        Square,
        StructureIndependentFromUser,
    }
}

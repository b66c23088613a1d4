namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// Base class for relationship items.
    /// </summary>
    internal abstract class RelationshipItemContext<TSource> : ItemContext
        where TSource : ItemContext, new()
    {
        /// <summary>
        /// Passes the type name up so binding checks that the wrapped item has this relationship
        /// type or none.
        /// </summary>
        public RelationshipItemContext(string typeName) : base(typeName) { }

        /// <summary>
        /// Source item
        /// </summary>
        public TSource SourceID { get; set; }
    }
}

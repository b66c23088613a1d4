/*
 * Pairs a flat element type record with a DocElement built from it.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class StackItem
    {
        public DocElementInline type { get; set; }
        public DocElement element { get; set; }
    }
}

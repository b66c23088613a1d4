/*
 * Raw record of one document element as loaded: relationship ids, type, sort order, bound item ids
 * and tracking mode; LoadItemsResultType lists these.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class DocumentElementType
    {
        public string id { get; set; }
        public string parentRelId { get; set; }
        public string relatedId { get; set; }
        public string type { get; set; }
        public int sortOrder { get; set; }
        public string boundItemId { get; set; }
        public string boundItemConfigId { get; set; }
        public string trackingMode { get; set; }
    }
}

/*
 * Raw cell record as loaded: its id, value, related and type ids, and style.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class TableItemType
    {
        public string id { get; set; }
        public string value { get; set; }
        public string relatedId { get; set; }
        public string typeId { get; set; }
        public CmfStyle cmfStyle { get; set; }
    }
}

/*
 * Identifies one view to export by its id and name, together with its document type and item.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class View
    {
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public string id { get; set; } // spreadsheet id
        public string name { get; set; }
    }
}

/*
 * Column definition as read for a spreadsheet view: the property it shows, its label and order,
 * editor settings, width and date pattern, header and content styles referenced by id, and links
 * used by additional columns.
 */
namespace Aras.Cmf.Publishing.Core
{
    internal class SpreadSheetColumn
    {
        public string id { get; set; }
        public string propertyId { get; set; }
        public string label { get; set; }
        public int columnOrder { get; set; }
        public string editorType { get; set; }
        public string editorDataSourceMethod { get; set; }
        public string editorDataSourceList { get; set; }
        public string editorHeader1 { get; set; }
        public string editorHeader1Width { get; set; }
        public string editorHeader2 { get; set; }
        public string editorHeader2Width { get; set; }
        public string headerStyleId { get; set; }
        public string datePattern { get; set; }
        public string contentStyleId { get; set; }
        public string initialWidth { get; set; }
        public string additPropertyId { get; set; }
        public string additSourceColumnId { get; set; }
        public string additParentPropertyId { get; set; }
    }
}

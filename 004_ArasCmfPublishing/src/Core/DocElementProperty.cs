/*
 * Defines one property shown as a spreadsheet column: its identity, data type, editor
 * configuration, header label and width, column order, header and content styles, date pattern,
 * and links used by additional properties. The computed-property list is supplied by the caller
 * and kept as that same reference. computedMethods starts empty and can only be filled in place.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class DocElementProperty
    {
        /// <summary>
        /// A null argument leaves computedProperty null for good, since the property has no setter.
        /// </summary>
        public DocElementProperty(Collection<ComputedProperty> computedProperty)
        {
            this.computedProperty = computedProperty;
            this.computedMethods = new Collection<string>();
        }

        public string editorType { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string dataType { get; set; }
        public int sortOrder { get; set; }
        public string typeId { get; set; }
        public string documentElementId { get; set; }
        public Collection<ComputedProperty> computedProperty { get; }
        public Collection<string> computedMethods { get; }
        public bool display { get; set; }
        public string editorDataSourceList { get; set; }
        public string editorDataSourceMethod { get; set; }
        public string editorHeader1 { get; set; }
        public string editorHeader1Width { get; set; }
        public string editorHeader2 { get; set; }
        public string editorHeader2Width { get; set; }
        public string label { get; set; }
        public int columnOrder { get; set; }

        public string initialWidth { get; set; }

        public CmfStyle contentStyle { get; set; }

        public CmfStyle headerStyle { get; set; }

        public string datePattern { get; set; }

        public bool isAdditional { get; set; }

        public string additParentPropertyId { get; set; }

        public string additPropertyId { get; set; }
    }
}

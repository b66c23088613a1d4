/*
 * Represents one column group of an exported sheet: its label, nesting level, style, the ids of
 * its columns and the property definitions shown under it.
 */
using System.Collections.ObjectModel;

namespace Aras.Cmf.Publishing.Core
{
    public class ColumnGroupElement
    {
        /// <summary>
        /// The parameterless form starts with an empty id list, so columnIds is not null when built
        /// this way.
        /// </summary>
        public ColumnGroupElement() : this(new Collection<string>())
        {
        }

        public ColumnGroupElement(Collection<string> columnIds)
        {
            this.properties = new Collection<DocElementProperty>();
            this.columnIds = columnIds;
        }

        public string id { get; set; }

        public string label { get; set; }

        public Collection<string> columnIds { get; }

        public int level { get; set; }

        public CmfStyle columnGroupStyle { get; set; }


        public Collection<DocElementProperty> properties { get; }


        /// <summary>
        /// Appends without checking for duplicates, so the same property can end up listed twice.
        /// </summary>
        public void addProperty(DocElementProperty propertyType)
        {
            this.properties.Add(propertyType);
        }
    }
}

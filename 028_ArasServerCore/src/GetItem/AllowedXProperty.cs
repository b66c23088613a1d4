namespace Aras.Server.Core
{
    /// <summary>
    /// An extended property allowed on an item type (its SourceId): its value is read from its
    /// storage table, joined to the item's row by item id and item type.
    /// </summary>
    public class AllowedXProperty : PropertyInfo
    {
        public AllowedXProperty()
        {
        }

        /// <summary>The allowed property of the definition (an xPropertyDefinition), with its settings.</summary>
        public AllowedXProperty(PropertyInfo xPropertyDefinitionInfo)
        {
            XPropertyDefinitionInfo = xPropertyDefinitionInfo;
            foreach (var property in typeof(PropertyInfo).GetProperties())
            {
                if (property.CanWrite)
                {
                    property.SetValue(this, property.GetValue(xPropertyDefinitionInfo));
                }
            }
        }

        public PropertyInfo XPropertyDefinitionInfo { get; }
    }
}

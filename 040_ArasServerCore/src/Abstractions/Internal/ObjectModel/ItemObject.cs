using System;
using System.Collections.Generic;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.ExceptionTypes;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;

namespace Aras.Server.Core.Abstractions.Internal.ObjectModel
{
    /// <summary>
    /// Named properties with unique names, plus free string attributes. Property throws
    /// KeyNotFoundException for an unknown name.
    /// </summary>
    public class ItemObject : ICloneable
    {
        private readonly Dictionary<string,IProperty> _mProperties;
        private Dictionary<string, string> _mAttributes;

        /// <summary>
        /// This protected constructor should only be used internally and has hazards associated with it!
        /// </summary>
        /// <remarks>
        /// Failure to include a full dictionary of the properties that are transferred into this class will lead to unknown behavior and potential crashes.
        /// This exists for optimization to avoid additional dictionary copies when the dictionary needs to be modified before copying.
        /// </remarks>
        protected ItemObject(IDictionary<string, IProperty> properties)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            _mProperties = new Dictionary<string, IProperty>(50);
            foreach(var kvp in properties)
            {
                // Every value must implement ICloneable, or the cast throws InvalidCastException.
                // Each value is cloned, so this item owns its properties.
                var cloned = ((ICloneable)kvp.Value).Clone();
                _mProperties.Add(kvp.Key,(IProperty)cloned);
            }
        }

        public ItemObject(IEnumerable<IPropertyDefinition> propertiesDefinition)
        {
            if (propertiesDefinition == null) throw new ArgumentNullException(nameof(propertiesDefinition));
            _mProperties = new Dictionary<string, IProperty>(50);
            foreach (var propertyDefinition in propertiesDefinition)
            {
                DefineProperty(propertyDefinition);
            }
        }

        protected ItemObject(ItemObject itemObject)
        {
            if (itemObject == null) throw new ArgumentNullException(nameof(itemObject));
            // Shares the source's property dictionary rather than copying it, so a property
            // defined on either item shows on both.
            _mProperties = itemObject._mProperties;
        }

        public ItemObject()
        {
            _mProperties = new Dictionary<string, IProperty>();
        }

        /// <summary>
        /// Created on first access, so items that never use attributes allocate no dictionary.
        /// </summary>
        public IDictionary<string,string> Attributes => _mAttributes ?? (_mAttributes = new Dictionary<string, string>());

        public IProperty DefineProperty(IPropertyDefinition propertyDefinition)
        {
            if (propertyDefinition == null) throw new ArgumentNullException(nameof(propertyDefinition));
            // The property is created before the name is checked. On a duplicate, the new one is
            // dropped and the existing one kept.
            var property = propertyDefinition.CreateProperty();
            try
            {
                _mProperties.Add(propertyDefinition.Name,property);
            }
            catch (ArgumentException)
            {
                throw new PropertyAlreadyExistsException();
            }

            return property;
        }

        public IProperty Property(string name)
        {
            return _mProperties[name];
        }

        public Property<T> Property<T>(string name)
        {
            // Throws InvalidCastException when the stored property is not a Property<T>.
            return (Property<T>) Property(name);
        }

        public IEnumerable<string> PropertyNames => _mProperties.Keys;

        #region Implementation of ICloneable

        public object Clone()
        {
            //The clone of any item element will also have fully cloned the _mProperties dictionary
            return new ItemObject((IDictionary<string, IProperty>)_mProperties);
        }

        #endregion
    }
}

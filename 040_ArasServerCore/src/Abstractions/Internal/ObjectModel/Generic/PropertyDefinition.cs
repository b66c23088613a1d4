/*
 * Keeps a property's name and nullability so each CreateProperty call returns a new, separate
 * Property<T> typed by T; no instance is shared between items.
 */
namespace Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic
{
    /// <summary>
    /// Names a property and creates it, empty, for ItemObject.DefineProperty.
    /// </summary>
    public interface IPropertyDefinition
    {
        string Name { get; }
        IProperty CreateProperty();
    }

    public class PropertyDefinition<T> : IPropertyDefinition
    {
        private readonly bool _isNullable;

        public PropertyDefinition(string name, bool isNullable)
        {
            Name = name;
            _isNullable = isNullable;
        }

        public string Name { get; }

        public IProperty CreateProperty() => new Property<T>(_isNullable, typeof(T));
    }
}

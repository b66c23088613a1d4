using System;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.ExceptionTypes;

namespace Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic
{
    /// <summary>
    /// One property of an ItemObject, set without knowing its value type.
    /// </summary>
    public interface IProperty
    {
        void SetValue(object value);
    }

    /// <summary>
    /// A typed property value. HasValue stays false until Value is set, so "no value" differs from
    /// a null value. A null value on a property that is not nullable throws
    /// PropertyIsNotNullableException.
    /// </summary>
    public class Property<T> : IProperty, ICloneable
    {
        private readonly bool _isNullable;
        private readonly Type _type;
        private T _value;

        public Property(bool isNullable, Type type)
        {
            _isNullable = isNullable;
            _type = type ?? throw new ArgumentNullException(nameof(type));
        }

        public bool HasValue { get; private set; }

        public T Value
        {
            get => _value;
            set
            {
                if (value == null && !_isNullable) throw new PropertyIsNotNullableException();
                _value = value;
                HasValue = true;
            }
        }

        /// <summary>Drops the value: HasValue is false again.</summary>
        public void Cleanup()
        {
            _value = default;
            HasValue = false;
        }

        public void SetValue(object value)
        {
            if (value != null && !_type.IsInstanceOfType(value)) throw new InvalidCastException();
            Value = (T)value;
        }

        public object Clone() => MemberwiseClone();
    }
}

/*
 * A query parameter kind for a property of one Innovator data type. Equality and hashing depend
 * only on that data type, so a freshly built PropertyType(String) equals the static
 * PropertyType.String used in registered method definitions. A QueryValueType of any other class
 * never equals it.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class PropertyType : QueryValueType
	{
		public static PropertyType String { get; } = new PropertyType(InnovatorDataType.String);
		public static PropertyType Integer { get; } = new PropertyType(InnovatorDataType.Integer);
		public static PropertyType Float { get; } = new PropertyType(InnovatorDataType.Float);
		public static PropertyType Decimal { get; } = new PropertyType(InnovatorDataType.Decimal);
		public static PropertyType Boolean { get; } = new PropertyType(InnovatorDataType.Boolean);
		public static PropertyType Date { get; } = new PropertyType(InnovatorDataType.Date);
		public static PropertyType Item { get; } = new PropertyType(InnovatorDataType.Item);
		public static PropertyType List { get; } = new PropertyType(InnovatorDataType.List);

		public InnovatorDataType OfDataType { get; }

		public PropertyType(InnovatorDataType type)
		{
			OfDataType = type;
		}

		public override bool Equals(QueryValueType other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return other is PropertyType type && OfDataType == type.OfDataType;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is QueryValueType type && Equals(type);
		}

		public override int GetHashCode()
		{
			// Uses the enum's numeric value, which stays consistent with Equals comparing
			// OfDataType alone.
			return (int)OfDataType;
		}

		public override string ToString()
		{
			// Renders as Property<name>, where the name comes from DataTypesConverter; this text
			// appears in method-not-found messages.
			return FormattableString.Invariant($"Property<{DataTypesConverter.InnDataTypesToString(OfDataType)}>");
		}
	}
}

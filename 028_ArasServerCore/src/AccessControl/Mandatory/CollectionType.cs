/*
 * Describes the type "collection of X" in MacPolicy method signatures, with shared instances for
 * string, integer, boolean, item and list elements. Two instances are equal when their element
 * data types match. For example, a new CollectionType(InnovatorDataType.String) equals String even
 * though it is a separate object.
 */
using System;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class CollectionType : QueryValueType
{
    public static CollectionType String { get; } = new CollectionType(InnovatorDataType.String);

    public static CollectionType Integer { get; } = new CollectionType(InnovatorDataType.Integer);

    public static CollectionType Boolean { get; } = new CollectionType(InnovatorDataType.Boolean);

    public static CollectionType Item { get; } = new CollectionType(InnovatorDataType.Item);

    public static CollectionType List { get; } = new CollectionType(InnovatorDataType.List);

    public InnovatorDataType OfDataType { get; }

    public CollectionType(InnovatorDataType type)
    {
        OfDataType = type;
    }

    /// <summary>
    /// Equality compares only OfDataType. Null, or any QueryValueType that is not a CollectionType,
    /// is never equal.
    /// </summary>
    public override bool Equals(QueryValueType? other)
    {
        return other switch
        {
            null => false,
            _ when ReferenceEquals(this, other) => true,
            CollectionType collectionType =>
                OfDataType == collectionType.OfDataType,
            _ => false
        };
    }

    public override bool Equals(object? obj)
    {
        return obj switch
        {
            null => false,
            _ when ReferenceEquals(this, obj) => true,
            QueryValueType queryValueType => Equals(queryValueType),
            _ => false
        };
    }

    /// <summary>
    /// Uses the enum's numeric value as the hash, which is consistent with Equals comparing only
    /// OfDataType.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)OfDataType;
    }

    public override string ToString()
    {
        return FormattableString.Invariant($"Collection<{DataTypesConverter.InnDataTypesToString(OfDataType)}>");
    }
}

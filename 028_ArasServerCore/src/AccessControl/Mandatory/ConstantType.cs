/*
 * Single-instance marker type for "a constant argument" in method signatures. The constructor is
 * private, so Instance is the only value, and any two ConstantType objects compare equal.
 */
namespace Aras.Server.Core.AccessControl.Mandatory;

internal sealed class ConstantType : QueryValueType
{
    private ConstantType()
    {
    }
    
    public static ConstantType Instance { get; } = new();
    
    public override bool Equals(QueryValueType? other)
    {
        return other switch
        {
            null => false,
            _ when ReferenceEquals(this, other) => true,
            ConstantType => true,
            _ => false
        };
    }

    /// <summary>
    /// The hash depends only on the runtime type, matching Equals, which ignores instance state.
    /// </summary>
    public override int GetHashCode()
    {
        return GetType().GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        return obj switch
        {
            null => false,
            _ when ReferenceEquals(this, obj) => true,
            _ when obj.GetType() != GetType() => false,
            _ => Equals((ConstantType)obj)
        };
    }

    public override string ToString()
    {
        return "Constant";
    }
}

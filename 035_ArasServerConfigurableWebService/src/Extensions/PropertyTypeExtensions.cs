using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices.Extensions;

internal static class PropertyTypeExtensions
{
    /// <summary>
    /// The display name of a server property type, as a schema declares it ("Item", "Color List").
    /// </summary>
    internal static string Convert(this InnovatorDataType dataType) => DatabasePropertyTypesConverter.Convert(dataType);

    /// <summary>
    /// True for a schema type name that is one of the primitive types the service exposes.
    /// </summary>
    internal static bool IsPrimitive(this string propertyType) => InnovatorPropertyTypesConverter.IsPrimitive(propertyType);
}

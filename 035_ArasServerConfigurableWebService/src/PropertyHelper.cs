/*
 * Provides two inlined checks on a property: whether its type definition exposes it as an OData
 * string, and whether its name is sort_order, ignoring case.
 */
using System.Runtime.CompilerServices;
using Aras.Server.Core;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class PropertyHelper
    {
        internal const string SortOrderProperty = "sort_order";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsStringProperty(string propertyName, TypeDefinition typeDefinition)
        {
            // IsPrimitive is checked first, so a non-primitive type returns false instead of
            // making ConvertPrimitive throw. For example, "String" maps to the String kind and
            // yields true, while "Integer" yields false.
            return InnovatorPropertyTypesConverter.IsPrimitive(typeDefinition
                       .Properties[propertyName].Type) &&
                   InnovatorToEdmPropertyTypeMapper.Map(InnovatorPropertyTypesConverter.ConvertPrimitive(
                       typeDefinition.Properties[propertyName].Type)) ==
                   EdmPrimitiveTypeKind.String;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsSortOrderProperty(string propertyName)
        {
            return propertyName.Equals(SortOrderProperty, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}

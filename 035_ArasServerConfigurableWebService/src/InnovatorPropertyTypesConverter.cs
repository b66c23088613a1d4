/*
 * Translates the type names that the service configuration may give for plain properties into
 * InnovatorDataType values. It accepts only a fixed set of eight names, matched exactly and
 * case-sensitively. IsPrimitive lets a caller test a name before calling ConvertPrimitive, which
 * throws on any name outside the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class InnovatorPropertyTypesConverter
    {
        private static readonly IReadOnlyDictionary<string, InnovatorDataType> SupportedPrimitivePropertyTypeNames = new Dictionary<string, InnovatorDataType>
        {
            { "Boolean", InnovatorDataType.Boolean },
            { "Date", InnovatorDataType.Date },
            { "Decimal", InnovatorDataType.Decimal },
            { "Float", InnovatorDataType.Float },
            { "Integer", InnovatorDataType.Integer },
            { "String", InnovatorDataType.String },
            { "Global Version", InnovatorDataType.GlobalVersion },
            { "Unsigned BigInt", InnovatorDataType.UnsignedBigInt },
        };

        /// <summary>
        /// Built once from the dictionary keys and used only in the error text, for example
        /// "Boolean, Date, Decimal, ..."; the order follows the dictionary's enumeration.
        /// </summary>
        private static readonly string PropertyTypesList = string.Join(", ",
            SupportedPrimitivePropertyTypeNames.Select(x => x.Key));

        internal static InnovatorDataType ConvertPrimitive(string propertyType)
        {
            if (!SupportedPrimitivePropertyTypeNames.TryGetValue(propertyType, out var primitivePropertyType))
            {
                // The lookup is case-sensitive, so "string" or "boolean" land here, and the
                // message lists the accepted names.
                throw new ArgumentException($"Property type '{propertyType}' is not supported. Enter one of the following: {PropertyTypesList}.");
            }

            return primitivePropertyType;
        }

        internal static bool IsPrimitive(string propertyType)
        {
            return SupportedPrimitivePropertyTypeNames.ContainsKey(propertyType);
        }
    }
}

/*
 * Maps an InnovatorDataType to the display name of its database property type through a fixed
 * lookup table, and throws ArgumentException for any type missing from the table. The error
 * message lists the accepted types and is built once, when the class is initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class DatabasePropertyTypesConverter
    {
        /// <summary>
        /// Lookup table for Convert, where any type not listed here is rejected. ThisItem shares
        /// the name "String" with String, so two keys give the same result and a name can't be
        /// mapped back to a single type.
        /// </summary>
        private static readonly IReadOnlyDictionary<InnovatorDataType, string> SupportedDatabasePropertyTypes =
            new Dictionary<InnovatorDataType, string>
            {
                { InnovatorDataType.Boolean, "Boolean" },
                { InnovatorDataType.Color, "Color" },
                { InnovatorDataType.ColorList, "Color List" },
                { InnovatorDataType.Date, "Date" },
                { InnovatorDataType.Decimal, "Decimal" },
                { InnovatorDataType.FilterList, "Filter List" },
                { InnovatorDataType.Float, "Float" },
                { InnovatorDataType.Foreign, "Foreign" },
                { InnovatorDataType.FormattedText, "Formatted Text" },
                { InnovatorDataType.GlobalVersion, "Global Version" },
                { InnovatorDataType.Image, "Image" },
                { InnovatorDataType.Integer, "Integer" },
                { InnovatorDataType.Item, "Item" },
                { InnovatorDataType.List, "List" },
                { InnovatorDataType.MultilingualString, "Multilingual String" },
                { InnovatorDataType.MultiValueList, "Multi Value List" },
                { InnovatorDataType.Sequence, "Sequence" },
                { InnovatorDataType.String, "String" },
                { InnovatorDataType.Text, "Text" },
                { InnovatorDataType.UnsignedBigInt, "Unsigned BigInt" },
                { InnovatorDataType.ThisItem, "String" }
            };

        /// <summary>
        /// List of supported database property types in String format.
        /// </summary>
        private static readonly string DatabasePropertyTypesList = string.Join(", ", SupportedDatabasePropertyTypes.Select(x => x.Key));

        /// <summary>
        /// Converts InnovatorDataType to its database property type name. 
        /// </summary>
        /// <param name="dataType">InnovatorDataType to convert</param>
        /// <returns>Database property type name</returns>
        internal static string Convert(InnovatorDataType dataType)
        {
            // TryGetValue sends unsupported values, including numbers outside the defined enum
            // members, to the error branch rather than throwing KeyNotFoundException.
            if (!SupportedDatabasePropertyTypes.TryGetValue(dataType, out string result))
            {
                // The list in the message is joined from the table keys, so it shows enum member
                // names such as "MultiValueList", not the display names: "Boolean, Color,
                // ColorList, ...".
                throw new ArgumentException($"Database property type '{dataType}' is not supported. Enter one of the following: {DatabasePropertyTypesList}.");
            }

            return result;
        }
    }
}

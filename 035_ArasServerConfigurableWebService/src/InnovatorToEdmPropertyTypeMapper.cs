/*
 * Chooses the OData EDM primitive kind used to expose each InnovatorDataType, so a caller such as
 * PropertyHelper can tell how a property will look on the OData side. Numeric, boolean and date
 * types get their own kinds. Foreign is refused because it is a navigation type, and every other
 * value, whether listed or not, falls to String.
 */
using System;
using Aras.Server.Core;
using Microsoft.OData.Edm;

namespace Aras.Server.ConfigurableWebServices
{
    internal static class InnovatorToEdmPropertyTypeMapper
    {
        internal static EdmPrimitiveTypeKind Map(InnovatorDataType innovatorPropertyType)
        {
            switch (innovatorPropertyType)
            {
                case InnovatorDataType.Integer:
                    return EdmPrimitiveTypeKind.Int32;
                case InnovatorDataType.Float:
                    return EdmPrimitiveTypeKind.Double;
                case InnovatorDataType.Decimal:
                    return EdmPrimitiveTypeKind.Decimal;
                case InnovatorDataType.Boolean:
                    return EdmPrimitiveTypeKind.Boolean;
                case InnovatorDataType.Date:
                    return EdmPrimitiveTypeKind.DateTimeOffset;
                // This case shares the Decimal kind with Decimal, because the EDM kinds offer no
                // unsigned integer type.
                case InnovatorDataType.UnsignedBigInt:
                    return EdmPrimitiveTypeKind.Decimal;
                // Foreign properties have to be handled as navigation properties before Map is
                // called; a Foreign value that reaches here raises ArgumentException.
                case InnovatorDataType.Foreign:
                    throw new ArgumentException($"\"{innovatorPropertyType}\" is navigation property type.");
                case InnovatorDataType.String:
                case InnovatorDataType.Text:
                case InnovatorDataType.MultiList:
                case InnovatorDataType.WebText:
                case InnovatorDataType.FormattedText:
                case InnovatorDataType.SimpleSearch:
                case InnovatorDataType.FormatString:
                case InnovatorDataType.Item:
                case InnovatorDataType.MultiValueList:
                case InnovatorDataType.Grid:
                case InnovatorDataType.FSN:
                case InnovatorDataType.Federated:
                case InnovatorDataType.List:
                case InnovatorDataType.Vault:
                case InnovatorDataType.MD5:
                case InnovatorDataType.Color:
                case InnovatorDataType.Image:
                case InnovatorDataType.GlobalVersion:
                case InnovatorDataType.TextFile:
                case InnovatorDataType.Photo:
                case InnovatorDataType.Sequence:
                case InnovatorDataType.ColorList:
                case InnovatorDataType.ItemIsVersionable:
                case InnovatorDataType.FilterList:
                // The explicit cases only record which types are expected to become strings. The
                // default branch also turns any enum value not named above into String instead of
                // failing.
                default:
                    return EdmPrimitiveTypeKind.String;
            }
        }
    }
}

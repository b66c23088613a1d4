/*
 * Helpers shared by the item wrappers: new upper-case hex IDs, enum parsing from stored strings,
 * and conversion between booleans and the "1"/"0" strings that item properties hold.
 */
using System;
using System.Globalization;

namespace Aras.CMF.PublicAPI
{
    internal static class MethodUtils
    {
        public static string NewId()
        {
            // Format "N" gives 32 hex digits with no hyphens, which are then upper-cased.
            return Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture);
        }

        /// <summary>Converts string value to enumerated type value.</summary>
        /// <typeparam name="T">The enumerated type.</typeparam>
        /// <param name="value">The string value.</param>
        /// <param name="noneValue">The enumerated type value, mapped to empty or <see langword="null"/> <paramref name="value"/>.</param>
        /// <returns>The parsed enumerated type value.</returns>
        internal static T GetEnumByValue<T>(string value, string noneValue)
            where T:struct, IConvertible
        {
            Type enumType = typeof (T);
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
            // Empty or null input parses noneValue instead, so each caller chooses which member
            // stands for an unset property.
            if (string.IsNullOrEmpty(value))
            {
                return (T)Enum.Parse(enumType, noneValue);
            }
            // Enum.Parse here is case-sensitive and also accepts numeric strings such as "2".
            return (T)Enum.Parse(enumType, value);
        }

        public static string Bool2String(this bool value)
        {
            return value ? "1" : "0";
        }

        public static string Bool2StringNullable(this bool? value)
        {
            if (!value.HasValue)
                return null;
            return value.Value ? "1" : "0";
        }

        /// <summary>
        /// Only an exact "1" or "0" is accepted; anything else, including empty or null, throws
        /// ArgumentException.
        /// </summary>
        public static bool String2Bool(this string value)
        {
            if (value == "1")
                return true;
            if (value == "0")
                return false;
            throw new ArgumentException("Boolean value isn't recognized.");
        }

        /// <summary>
        /// Empty or null means unset and yields null; any other value goes through String2Bool's
        /// strict check.
        /// </summary>
        public static bool? String2BoolNullable(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return value.String2Bool();
        }
    }
}

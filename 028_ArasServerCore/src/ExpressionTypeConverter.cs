/*
 * Converts a literal constant into a typed expression constant so that it can be compared with
 * typed values. Booleans test for "1", dates are parsed in the corporate time zone, numbers are
 * parsed with the invariant culture, and decimals are rounded to a scale. Any type not handled
 * here gets a plain conversion of the given expression.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Aras.QueryBuilder;
using Expression = System.Linq.Expressions.Expression;
using Aras.I18NUtils;
using DateTimeConverter = Aras.I18NUtils.DateTimeConverter;

namespace Aras.Server.Core
{
    namespace AccessControl.Mandatory.CSharpExpressions
    {

        internal class ExpressionTypeConverter : IExpressionTypeConverter
        {
            private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;
            /// <summary>
            /// Only these types, plain or nullable, are parsed from the constant's text; every
            /// other type except bool falls through to Expression.Convert.
            /// </summary>
            private static readonly List<Type> ListOfTypesToCastFromStringExplicitly = new List<Type>()
            {
              typeof(int),
              typeof(double),
              typeof(decimal),
              typeof(DateTime),
              typeof(int?),
              typeof(double?),
              typeof(decimal?),
              typeof(DateTime?)
            };

            public ExpressionTypeConverter(ICorporateTimeZoneProvider corporateTimeZoneProvider)
            {
                _corporateTimeZoneProvider = corporateTimeZoneProvider;
            }

            /// <summary>
            /// Parses the text with the type's TypeDescriptor converter under the invariant
            /// culture. Any failure returns default(T): for example, "abc" gives 0 for int and null
            /// for int?.
            /// </summary>
            private static T GetConstantValue<T>(string input)
            {
                try
                {
                    return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, input);
                }
                catch (Exception)
                {
                    return default;
                }
            }

            public Expression CastConstantExpressionToType(Type type, int? decimalScale, Constant constant, Expression constantExpression)
            {
                var isBoolean = type == typeof(bool);
                if (isBoolean)
                {
                    // Only the exact text "1" is true; "true", "0" and empty text all give false.
                    return Expression.Constant(constant.Value == "1", type);
                }

                if (ListOfTypesToCastFromStringExplicitly.Contains(type))
                {
                    object convertedValue;

                    if (type == typeof(DateTime) || type == typeof(DateTime?))
                    {
                        var str = constant.Value;
                        // Null or empty date text becomes a null constant instead of being parsed.
                        if (string.IsNullOrEmpty(str))
                            return Expression.Constant(null, type);
                        return Expression.Constant(DateTimeConverter.ParseFromLocal(_corporateTimeZoneProvider.GetCorporateTimeZone(null), str), type);
                    }

                    // GetConstantValue is generic, so it is closed over the target type by
                    // reflection at run time.
                    convertedValue = typeof(ExpressionTypeConverter)
                       .GetMethod(nameof(GetConstantValue), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                       .MakeGenericMethod(type)
                       .Invoke(this, new object[] { constant.Value });

                    if (type == typeof(Decimal) || type == typeof(Decimal?))
                    {
                        if (convertedValue != null)
                        {
                            // A missing scale rounds to a whole number. For example, 2.345 with
                            // scale 2 gives 2.35, and 2.5 with no scale gives 3, because midpoints
                            // round away from zero.
                            int decScale = decimalScale ?? 0;
                            convertedValue = Decimal.Round((Decimal)(convertedValue), decScale, MidpointRounding.AwayFromZero);
                        }
                    }
                    return Expression.Constant(convertedValue, type);
                }
                // Other types keep the caller's expression and only add a cast to the target type.
                return Expression.Convert(constantExpression, type);
            }
        }
    }
}

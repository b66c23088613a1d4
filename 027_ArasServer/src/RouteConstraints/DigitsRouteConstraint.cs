/*
 * Route constraint that accepts a route value only when its invariant-culture text parses as an
 * Int32 written with digits alone. Match finds and converts the value, and CheckConstraintCore
 * does the parsing.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Aras.Server.RouteConstraints
{
    internal class DigitsRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            if (routeKey == null)
                throw new ArgumentNullException(nameof(routeKey));
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // Absent or null values never match, and a boxed number such as 42 becomes "42" before
            // the check.
            if (values.TryGetValue(routeKey, out object value) && value != null)
            {
                var valueString = Convert.ToString(value, CultureInfo.InvariantCulture);

                return valueString != null && CheckConstraintCore(valueString);
            }

            return false;
        }

        private static bool CheckConstraintCore(string valueString)
        {
            // NumberStyles.None allows no sign, spaces or separators, so "007" passes but "-1", "
            // 5" and "" fail, and "2147483648" fails because it overflows int.
            return int.TryParse(valueString, NumberStyles.None, CultureInfo.InvariantCulture, out _);
        }
    }
}

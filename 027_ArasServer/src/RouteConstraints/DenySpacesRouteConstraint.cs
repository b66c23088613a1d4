/*
 * Route constraint that accepts a route value only when its invariant-culture text contains no
 * whitespace. Match looks up the value for routeKey, converts it to a string and hands it to
 * CheckConstraintCore.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Aras.Server.RouteConstraints
{
    internal class DenySpacesRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            if (routeKey == null)
                throw new ArgumentNullException(nameof(routeKey));
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // A missing key or a null value makes the match fail rather than pass.
            if (values.TryGetValue(routeKey, out object value) && value != null)
            {
                string valueString = Convert.ToString(value, CultureInfo.InvariantCulture);

                return valueString != null && CheckConstraintCore(valueString);
            }

            return false;
        }

        private static bool CheckConstraintCore(string valueString)
        {
            // char.IsWhiteSpace also catches tabs and line breaks, so "a b" and "a\tb" fail, while
            // an empty string passes because Any finds nothing.
            return !valueString.Any(char.IsWhiteSpace);
        }
    }
}

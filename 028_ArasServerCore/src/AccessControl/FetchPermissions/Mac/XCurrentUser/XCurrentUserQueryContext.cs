/*
 * Bundles the three sets of conditions that decide which current-user data gets fetched.
 */
using Aras.QueryBuilder;
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XCurrentUser
{
    internal class XCurrentUserQueryContext
    {
        /// <summary>
        /// Each expression's single constant parameter becomes a column alias in the classification
        /// query.
        /// </summary>
        public IEnumerable<MethodCallExpression> IsClassifiedByXClassConditions { get; }

        public IEnumerable<MethodCallExpression> IsPropertyDefinedConditions { get; }

        /// <summary>
        /// This list of X properties is passed unchanged to the property-value query.
        /// </summary>
        public IEnumerable<AllowedXProperty> XProperties { get; }

        public XCurrentUserQueryContext(IEnumerable<MethodCallExpression> isClassifiedByXClassConditions, IEnumerable<MethodCallExpression> isPropertyDefinedConditions, IEnumerable<AllowedXProperty> xProperties)
        {
            IsClassifiedByXClassConditions = isClassifiedByXClassConditions;
            IsPropertyDefinedConditions = isPropertyDefinedConditions;
            XProperties = xProperties;
        }
    }
}

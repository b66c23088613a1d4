/*
 * Chooses a builder for a property. When the PropertyInfo is a TProperty, the delegate given at
 * construction creates the builder from it; any other PropertyInfo yields null, meaning this
 * factory does not apply.
 */
using System;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
    internal class AggregatePropertyInfoSqlQueryBuilderFactory<TProperty, TBuilder> : IPropertyInfoSqlQueryBuilderFactory
        where TProperty: AggregateProperty
        where TBuilder: PropertyInfoSqlQueryBuilder
    {
        private readonly Func<TProperty, TBuilder> _builderCreator;

        internal AggregatePropertyInfoSqlQueryBuilderFactory(Func<TProperty, TBuilder> builderCreator)
        {
            _builderCreator = builderCreator;
        }

        public PropertyInfoSqlQueryBuilder GetSqlQueryBuilder(PropertyInfo propertyInfo)
        {
            if (propertyInfo is TProperty)
            {
                return _builderCreator((TProperty)propertyInfo);
            }

            return null;
        }
    }
}

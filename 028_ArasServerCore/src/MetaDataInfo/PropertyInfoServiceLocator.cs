using System;
using System.Collections.Concurrent;
using Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator;

namespace Aras.Server.Core
{
    /// <summary>Makes the SQL builder of a property, or null for a property it does not build.</summary>
    internal interface IPropertyInfoSqlQueryBuilderFactory
    {
        PropertyInfoSqlQueryBuilder GetSqlQueryBuilder(PropertyInfo propertyInfo);
    }

    internal static class PropertyInfoExtensions
    {
        /// <summary>The SQL builder of the property, from the factory registered for its kind.</summary>
        public static PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance(this PropertyInfo propertyInfo)
        {
            return PropertyInfoServiceLocator.PropertyInfoSqlQueryBuilderFactoryProvider.GetSqlQueryBuilder(propertyInfo);
        }
    }
}

namespace Aras.Server.Core.MetaDataInfo.PropertyInfo.ServiceLocator
{
    /// <summary>Where the property SQL builder factories are kept.</summary>
    internal static class PropertyInfoServiceLocator
    {
        public static PropertyInfoSqlQueryBuilderFactoryProvider PropertyInfoSqlQueryBuilderFactoryProvider { get; } = new PropertyInfoSqlQueryBuilderFactoryProvider();
    }

    /// <summary>
    /// The factory of each kind (class) of property; a property of a kind with none gets the
    /// builder of its data type.
    /// </summary>
    internal class PropertyInfoSqlQueryBuilderFactoryProvider
    {
        private readonly ConcurrentDictionary<Type, IPropertyInfoSqlQueryBuilderFactory> _factories = new ConcurrentDictionary<Type, IPropertyInfoSqlQueryBuilderFactory>();

        public PropertyInfoSqlQueryBuilderFactoryProvider()
        {
            RegisterFactory<AllowedXProperty>(new AllowedXPropertyInfoSqlQueryBuilderFactory<AllowedXPropertySqlQueryBuilder>(this, builder => new AllowedXPropertySqlQueryBuilder(builder)));
        }

        public void RegisterFactory<TProperty>(IPropertyInfoSqlQueryBuilderFactory factory) where TProperty : Core.PropertyInfo
        {
            _factories[typeof(TProperty)] = factory;
        }

        internal PropertyInfoSqlQueryBuilder GetSqlQueryBuilder(Core.PropertyInfo propertyInfo)
        {
            return _factories.TryGetValue(propertyInfo.GetType(), out var factory)
                ? factory.GetSqlQueryBuilder(propertyInfo)
                : GetDataTypeSqlQueryBuilder(propertyInfo);
        }

        /// <summary>The builder of the property's data type, whatever its kind.</summary>
        internal PropertyInfoSqlQueryBuilder GetDataTypeSqlQueryBuilder(Core.PropertyInfo propertyInfo)
        {
            switch (propertyInfo.DataType)
            {
                case InnovatorDataType.Integer:
                    return new IntegerPropertyInfoSqlQueryBuilder(propertyInfo);
                case InnovatorDataType.Date:
                    return new DatePropertyInfoSqlQueryBuilder(propertyInfo, PropertyInfoSqlBuilderFactoryConfigurator.SessionI18nContext?.GetTimeZone());
                default:
                    return new PropertyInfoSqlQueryBuilder(propertyInfo);
            }
        }
    }

    /// <summary>An extended property's builder: the builder of its data type wrapped by TBuilder.</summary>
    internal class AllowedXPropertyInfoSqlQueryBuilderFactory<TBuilder> : IPropertyInfoSqlQueryBuilderFactory
    {
        private readonly PropertyInfoSqlQueryBuilderFactoryProvider _provider;
        private readonly Func<PropertyInfoSqlQueryBuilder, TBuilder> _builderCreator;

        internal AllowedXPropertyInfoSqlQueryBuilderFactory(PropertyInfoSqlQueryBuilderFactoryProvider provider, Func<PropertyInfoSqlQueryBuilder, TBuilder> builderCreator)
        {
            _provider = provider;
            _builderCreator = builderCreator;
        }

        PropertyInfoSqlQueryBuilder IPropertyInfoSqlQueryBuilderFactory.GetSqlQueryBuilder(Core.PropertyInfo propertyInfo)
        {
            return _builderCreator(_provider.GetDataTypeSqlQueryBuilder(propertyInfo)) as PropertyInfoSqlQueryBuilder;
        }
    }

    /// <summary>Gives the property SQL builders the session's language and time zone.</summary>
    internal static class PropertyInfoSqlBuilderFactoryConfigurator
    {
        private static ISessionI18nProvider _sessionI18nProvider;

        /// <summary>The request's i18n context; null before Configure or outside a request.</summary>
        internal static ISessionI18nContext SessionI18nContext => _sessionI18nProvider?.GetSessionI18nContext();

        public static void Configure(ISessionI18nProvider sessionI18nProvider)
        {
            _sessionI18nProvider = sessionI18nProvider;
        }
    }
}

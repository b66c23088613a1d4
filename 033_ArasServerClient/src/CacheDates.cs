/*
 * Returns last-modified dates for kinds of metadata, such as item types, forms, lists and
 * lifecycle states, reading each one through the shared ICache. Every getter passes CacheDriver a
 * key from a dates type and a lambda that builds that type from the Innovator database, then
 * returns the entry's Value. GetItemsMetadata chooses which dates type to read from a type name,
 * and the other getters each read one fixed entry. The instance keeps only the cache and database
 * it was built with, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;

namespace Aras.Server.Client
{
    /// <summary>
    /// These attributes name every dates type whose cache entry the methods below read, sixteen in
    /// all.
    /// </summary>
    [CacheDependency(typeof(LastModifiedSearchModeDate))]
    [CacheDependency(typeof(ItemTypeDates))]
    [CacheDependency(typeof(ClientMethodDates))]
    [CacheDependency(typeof(ClientMethodsDates))]
    [CacheDependency(typeof(IdentityDates))]
    [CacheDependency(typeof(ListDates))]
    [CacheDependency(typeof(FormDates))]
    [CacheDependency(typeof(RelationshipTypeDates))]
    [CacheDependency(typeof(ConfigurableUiDates))]
    [CacheDependency(typeof(ConfigurableUiControlsDates))]
    [CacheDependency(typeof(PresentationConfigurationDates))]
    [CacheDependency(typeof(CommandBarSectionDates))]
    [CacheDependency(typeof(ConfigurableUiCommandDates))]
    [CacheDependency(typeof(ContentTypeByDocumentItemTypeDates))]
    [CacheDependency(typeof(XClassificationTreeDates))]
    [CacheDependency(typeof(LifeCycleStateDates))]
    internal class CacheDates : ICacheDates
    {
        /// <summary>
        /// ServerClientModule resolves this per lifetime scope, so the cache and database come from
        /// that scope.
        /// </summary>
        public CacheDates(ICache cache, IDatabase database)
        {
            _cache = cache;
            _database = database;
        }

        public DateTime GetLastModifiedSearchModeDate()
        {
            // The lambda is the factory handed to CacheDriver; its list parameter is not used, and
            // the instance is built only from the Innovator database.
            return _cache.CacheDriver(
                LastModifiedSearchModeDate.GetKey(),
                list => LastModifiedSearchModeDate.GetInstance(_database.InnDatabase)).Value;
        }

        /// <summary>
        /// Maps a type name to a cached list of metadata dates, for example "Form" reads FormDates
        /// and "Identity" reads IdentityDates.
        /// </summary>
        public List<MetaDataDate> GetItemsMetadata(string type)
        {
            // A null or empty name returns null rather than the item type list that unknown names
            // get.
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            CacheDatesType cacheDatesType;

            // Enum.TryParse is case-sensitive here, so "form" or any unknown name falls back to
            // ItemType.
            if (!Enum.TryParse(type, out cacheDatesType))
            {
                cacheDatesType = CacheDatesType.ItemType;
            }

            List<MetaDataDate> result;

            switch (cacheDatesType)
            {
                case CacheDatesType.RelationshipType:
                    result = _cache.CacheDriver(
                        RelationshipTypeDates.GetKey(),
                        list => RelationshipTypeDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.Form:
                    result = _cache.CacheDriver(
                        FormDates.GetKey(),
                        list => FormDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.List:
                    result = _cache.CacheDriver(
                        ListDates.GetKey(),
                        list => ListDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.Identity:
                    result = _cache.CacheDriver(
                        IdentityDates.GetKey(),
                        list => IdentityDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.ClientMethod:
                    result = _cache.CacheDriver(
                        ClientMethodDates.GetKey(),
                        list => ClientMethodDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.ConfigurableUi:
                    result = _cache.CacheDriver(
                        ConfigurableUiDates.GetKey(),
                        list => ConfigurableUiDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.ConfigurableUiControl:
                    result = _cache.CacheDriver(
                        ConfigurableUiControlsDates.GetKey(),
                        list => ConfigurableUiControlsDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.ConfigurableUiCommand:
                    result = _cache.CacheDriver(
                        ConfigurableUiCommandDates.GetKey(),
                        list => ConfigurableUiCommandDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.PresentationConfiguration:
                    result = _cache.CacheDriver(
                        PresentationConfigurationDates.GetKey(),
                        list => PresentationConfigurationDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.CommandBarSection:
                    result = _cache.CacheDriver(
                        CommandBarSectionDates.GetKey(),
                        list => CommandBarSectionDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.ContentTypeByDocumentItemType:
                    result = _cache.CacheDriver(
                        ContentTypeByDocumentItemTypeDates.GetKey(),
                        list => ContentTypeByDocumentItemTypeDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.XClassificationTree:
                    result = _cache.CacheDriver(
                        XClassificationTreeDates.GetKey(),
                        list => XClassificationTreeDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                case CacheDatesType.LifecycleState:
                    result = _cache.CacheDriver(
                        LifeCycleStateDates.GetKey(),
                        list => LifeCycleStateDates.GetInstance(_database.InnDatabase)).Value;
                    break;

                // Covers CacheDatesType.ItemType, the fallback above and any enum member without
                // its own case.
                default:
                    result = _cache.CacheDriver(
                        ItemTypeDates.GetKey(),
                        list => ItemTypeDates.GetInstance(_database.InnDatabase)).Value;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns one DateTime for client methods as a whole, read from a separate key from the
        /// per-item ClientMethodDates list.
        /// </summary>
        public DateTime GetLastModifiedClientMethodsDate()
        {
            return _cache.CacheDriver(
                ClientMethodsDates.GetKey(),
                list => ClientMethodsDates.GetInstance(_database.InnDatabase)).Value;
        }

        public DateTime GetLastModifiedXClassificationTreeDate()
        {
            // Reads the same cache entry as the XClassificationTree case above and reduces its
            // list to the latest ModifiedOn.
            return _cache.CacheDriver(
                XClassificationTreeDates.GetKey(),
                list => XClassificationTreeDates.GetInstance(_database.InnDatabase)).Value.Max(metaDataDate => metaDataDate.ModifiedOn);
        }

        private readonly ICache _cache;
        private readonly IDatabase _database;
    }
}

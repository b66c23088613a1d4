/*
 * Turns item type ids into permission objects that describe the secured function of each item
 * type. Ids come either from a database query for all item types with secured functions or from a
 * single id the caller supplies. Each id is looked up in the item type cache, and ids the cache
 * does not know are dropped. A permission class is then chosen by the item type's name or by its
 * shape. Active mandatory access control policies, loaded once per call, and derived relationship
 * infos under domain access control are attached next. If an item type's permission cannot hold
 * them, the whole call ends with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Domain;
using Aras.Server.Core.AccessControl.Inherited;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.RoleBased;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl
{
    /// <summary>
    /// The factory used to get an instance of <see cref="IItemTypePermission"/> for ItemTypes.
    /// </summary>
    internal class ItemTypePermissionFactory : IItemTypePermissionFactory
    {
        /// <summary>
        /// Shared by every call, because the comparer keeps no state; it decides which MAC policies
        /// apply to an item type.
        /// </summary>
        private static readonly IEqualityComparer<ItemTypeInfo> ItemTypeInfoByIdComparer =
            new ItemTypeInfoEqualityComparer();

        /// <summary>
        /// Keyed by item type name with the default ordinal, case-sensitive string comparison;
        /// ToDictionary would throw at construction if two predefined permissions had the same
        /// Name.
        /// </summary>
        private readonly Dictionary<string, IItemTypePermission> _predefinedPermissions;

        private readonly Innovator _innovator;

        private readonly ICacheItemType _cacheItemType;

        private readonly ICacheProperties _cacheProperties;

        private readonly ICacheRelationshipType _cacheRelationshipType;

        private readonly ICachePermissions _cachePermissions;

        private readonly IDatabase _database;

        private readonly MacService _macService;

        private readonly ICacheIdentity _cacheIdentity;

        private readonly IErrorLookup _errorLookup;

        private readonly IXProperties _xProperties;

        private readonly ICacheXProperties _cacheXProperties;

        private readonly IServerConnection _serverConnection;

        private readonly ISqlFunctionHelper _sqlFunctionHelper;

        private readonly IInnovatorVariables _innovatorVariables;

        private readonly IQuery<DerivedRelationshipInfoUnderDomainAccessControlContext, List<DerivedRelationshipInfo>>
            _derivedRelationshipInfoUnderDomainAccessControlQuery;

        private readonly IQuery<FindItemTypeIdsForSecuredFunctionsContext, IReadOnlyCollection<string>>
            _findItemTypeIdsForSecuredFunctions;

        private readonly IQueryItemToItemTypeConverter _queryItemToItemTypeConverter;

        private readonly ICorporateTimeZoneProvider _corporateTimeZoneProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemTypePermissionFactory"/> class.
        /// </summary>
        /// <param name="cacheItemType">An instance of <see cref="ICacheItemType"/> which contains cached ItemTypes.</param>
        /// <param name="cacheProperties">An instance of <see cref="ICacheProperties"/> which contains cached ItemType properties.</param>
        /// <param name="database">An instance of <see cref="IDatabase"/> to query ItemType through SQL.</param>
        /// <param name="errorLookup">Error lookup.</param>
        /// <param name="xProperties">An instance of <see cref="IXProperties"/> that manages xProperties.</param>
        /// <param name="cacheXProperties">An instance of <see cref="ICacheXProperties" /> that manages a cache of xProperties.</param>
        /// <param name="serverConnection">An instance of <see cref="IServerConnection"/> to connect to the Aras server.</param>
        /// <param name="sqlFunctionHelper">An instance of <see cref="ISqlFunctionHelper"/> to execute certain SQL queries.</param>
        public ItemTypePermissionFactory(
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties,
            ICacheRelationshipType cacheRelationshipType,
            ICacheIdentity cacheIdentity,
            ICachePermissions cachePermissions,
            IDatabase database,
            IErrorLookup errorLookup,
            IXProperties xProperties,
            ICacheXProperties cacheXProperties,
            IServerConnection serverConnection,
            ISqlFunctionHelper sqlFunctionHelper,
            ISessionI18nProvider sessionI18NProvider,
            IInnovatorVariables innovatorVariables,
            IQueryItemToItemTypeConverter queryItemToItemTypeConverter,
            ICorporateTimeZoneProvider corporateTimeZoneProvider)
        {
            _errorLookup = errorLookup;
            // Each of these eight instances is created once and handed out again on every lookup
            // of its name, so values set on them in GetPermissions stay on that shared object
            // between calls.
            _predefinedPermissions = new List<IItemTypePermission>
            {
                new FileItemTypePermission(database, cacheItemType, cacheProperties),
                new FileRepresentationFileItemTypePermission(database, cacheItemType, cacheProperties),
                new FileRepresentationItemTypePermission(database, cacheItemType, cacheProperties),
                new SecureMessageItemTypePermission(database, cacheItemType, cacheProperties),
                new SecureMessageMarkupItemTypePermission(database, cacheItemType, cacheProperties),
                new SecureMessageAudioItemTypePermission(database, cacheItemType, cacheProperties),
                new SecureMessageVideoItemTypePermission(database, cacheItemType, cacheProperties),
                new SecureMessageFlaggedByItemTypePermission(database, cacheItemType, cacheProperties)
            }.ToDictionary(p => p.Name, p => p);

            _database = database;
            _cacheItemType = cacheItemType;
            _cacheProperties = cacheProperties;
            _cacheRelationshipType = cacheRelationshipType;
            _cachePermissions = cachePermissions;
            _xProperties = xProperties;
            _cacheXProperties = cacheXProperties;
            _serverConnection = serverConnection;
            _sqlFunctionHelper = sqlFunctionHelper;
            _innovatorVariables = innovatorVariables;
            _cacheIdentity = cacheIdentity;

            // This one Innovator instance is shared by the MAC service and by every condition
            // parser and compiler built later.
            _innovator = IomFactory.CreateInnovator(serverConnection);
            // Both queries are built here rather than injected, and both read through the same
            // database wrapper as the rest of the factory.
            _derivedRelationshipInfoUnderDomainAccessControlQuery
                = new SqlDerivedRelationshipInfoUnderDomainAccessControlQuery(cacheItemType, cacheProperties, _database);
            _findItemTypeIdsForSecuredFunctions = new SqlFindItemTypeIdsForSecuredFunctionsQuery(_database);

            // The session i18n provider is used only here; GetPermissions asks this service for
            // the active MAC policies.
            _macService = new MacService(_innovator, database, cacheItemType, cacheProperties, cacheIdentity, cachePermissions, errorLookup, xProperties, sessionI18NProvider);
            _queryItemToItemTypeConverter = queryItemToItemTypeConverter;
            _corporateTimeZoneProvider = corporateTimeZoneProvider;
        }

        private IEnumerable<string> GetSourceItemTypeIdsForSecuredFunctions()
        {
            // Passes the Empty context, so the ids returned depend only on what the query itself
            // selects from the database.
            return _findItemTypeIdsForSecuredFunctions.Ask(FindItemTypeIdsForSecuredFunctionsContext.Empty);
        }

        public IReadOnlyCollection<IItemTypePermission> GetAllPermissions()
        {
            // ToList forces the whole pipeline, so every cache lookup and every exception from
            // GetPermissions happens inside this call.
            return GetPermissions(GetSourceItemTypeIdsForSecuredFunctions()).ToList();
        }

        public IItemTypePermission GetPermissionById(string itemTypeId)
        {
            // If the cache does not know the id, the list is empty and the result is null; one id
            // gives at most one permission, so SingleOrDefault cannot throw here.
            return GetPermissions(new List<string> { itemTypeId }).SingleOrDefault();
        }

        private IEnumerable<IItemTypePermission> GetPermissions(IEnumerable<string> itemTypeIds)
        {
            // This sequence is lazy, so the cache lookups run during the foreach below; ids with
            // no cached item type are skipped silently.
            var itemTypes = itemTypeIds
                .Select(id => _cacheItemType.TryGetItemType(CriteriaType.Id, id))
                .Where(it => it != null);
            // Loaded once and reused for every item type in this call, instead of once per item
            // type.
            var macPolicies = _macService.GetActiveMacPolicies();

            var itemTypePermissions = new List<IItemTypePermission>();

            foreach (var itemType in itemTypes)
            {
                // A policy applies when its AppliedTo list holds an item type with the same
                // runtime type and Name, using the comparer defined below; this filter is lazy and
                // runs when it is passed on or tested.
                var itemTypeMacPolicies = macPolicies.Where(p => p.AppliedTo.Contains(itemType, ItemTypeInfoByIdComparer));
                var permission = GetPermissionByItemTypeInfo(itemType);

                // A permission that supports MAC receives the filtered list even when it is empty,
                // so it can replace any policies set on it before.
                if (permission.IsMandatoryAccessControlSupported)
                {
                    permission.SetMandatoryAccessControlPolicies(itemTypeMacPolicies);
                }
                else if (itemTypeMacPolicies.Any())
                {
                    // A permission without MAC support must have no applied policy; one match
                    // aborts the whole call with a localized MacPolicyException, and no item types
                    // are returned.
                    throw new MacPolicyException(_errorLookup.Lookup("mp_NotAllowedOperation"));
                }

                // Runs one query per item type, keyed by its Id.
                var derivedRelationshipInfos = GetDerivedRelationshipInfosByItemType(itemType);

                if (derivedRelationshipInfos != null && derivedRelationshipInfos.Any())
                {
                    if (!permission.IsDomainAccessControlSupported)
                    {
                        // Derived relationship infos on an item type whose permission lacks domain
                        // access control support also abort the whole call.
                        throw new InvalidOperationException();
                    }
                    else
                    {
                        permission.SetDomainAccessControl(derivedRelationshipInfos);
                    }
                }

                // The input order is kept, minus the ids that were dropped.
                itemTypePermissions.Add(permission);
            }

            return itemTypePermissions;
        }

        private IItemTypePermission GetPermissionByItemTypeInfo(ItemTypeInfo itemType)
        {
            // Returns null for a null item type; GetPermissions has already filtered nulls out.
            if (itemType == null)
            {
                return null;
            }

            // A new compiler is built for each item type, and only the relationship branch and the
            // final plain branch below receive it.
            var conditionCompiler = new MacConditionCompiler(
                new MacConditionParser(_innovator, _cacheProperties, _errorLookup, _xProperties, _cachePermissions),
                _database.InnDatabase,
                _cacheItemType,
                _cacheProperties,
                _cachePermissions,
                _cacheIdentity,
                _errorLookup,
                _xProperties,
                _cacheXProperties,
                _innovator,
                _corporateTimeZoneProvider,
                _queryItemToItemTypeConverter);

            // A predefined name wins over every shape test below, so those item types never get a
            // polymorphic, relationship or other generated permission.
            if (!_predefinedPermissions.TryGetValue(itemType.Name, out IItemTypePermission permission))
            {
                // The branch order sets precedence: polymorphic checks come first, then x-class
                // auto-relationships and content property items, and only after them the plain
                // relationship test. An item type matching several tests gets the first match.
                if (itemType.ImplementationType == ImplementationType.Polymorphic)
                {
                    // The file container and LORRELIN polymorphic types get subclasses that also take
                    // the SQL function helper.
                    if (PolymorphicItemTypePermission.IsFileContainerItemsItemType(itemType))
                    {
                        // The two special polymorphic subclasses differ from the generic one only
                        // in also receiving the SQL function helper.
                        permission = new FileContainerItemsPolymorphicItemTypePermission(
                            itemType,
                            _database,
                            _sqlFunctionHelper,
                            _cacheItemType,
                            _cacheProperties,
                            _xProperties,
                            _cachePermissions,
                            _serverConnection,
                            _errorLookup);
                    }
                    else if (PolymorphicItemTypePermission.IsLorrelinItemsItemType(itemType))
                    {
                        permission = new LorrelinItemsPolymorphicItemTypePermission(
                            itemType,
                            _database,
                            _sqlFunctionHelper,
                            _cacheItemType,
                            _cacheProperties,
                            _xProperties,
                            _cachePermissions,
                            _serverConnection,
                            _errorLookup);
                    }
                    else
                    {
                        permission = new PolymorphicItemTypePermission(
                            itemType,
                            _database,
                            _cacheItemType,
                            _cacheProperties,
                            _xProperties,
                            _cachePermissions,
                            _serverConnection,
                            _errorLookup);
                    }
                }
                else if (XClassifiableItemXClassItemTypePermission.IsAutoRelationshipOnXClass(itemType))
                {
                    // This branch and the content property branch both take the relationship type
                    // cache, like RelationshipItemTypePermission, but get no MAC service or
                    // condition compiler.
                    permission = new XClassifiableItemXClassItemTypePermission(
                        itemType,
                        _database,
                        _cacheItemType,
                        _cacheRelationshipType,
                        _cacheProperties,
                        _xProperties,
                        _cachePermissions,
                        _serverConnection,
                        _errorLookup);
                }
                else if (ContentPropertyItemsItemTypePermission.IsContentPropertyItem(itemType))
                {
                    permission = new ContentPropertyItemsItemTypePermission(
                        itemType,
                        _database,
                        _cacheItemType,
                        _cacheRelationshipType,
                        _cacheProperties,
                        _xProperties,
                        _cachePermissions,
                        _serverConnection,
                        _errorLookup);
                }
                else if (itemType.IsRelationship)
                {
                    // Only this branch also receives the domain access control query.
                    permission = new RelationshipItemTypePermission(
                        itemType,
                        _macService,
                        conditionCompiler,
                        _database,
                        _cacheItemType,
                        _cacheRelationshipType,
                        _cacheProperties,
                        _derivedRelationshipInfoUnderDomainAccessControlQuery,
                        _xProperties,
                        _cachePermissions,
                        _serverConnection,
                        _errorLookup);
                }
                else
                {
                    // This is the fallback for any item type that matched none of the tests above.
                    permission = new ItemTypeInfoItemTypePermission(
                        itemType,
                        _macService,
                        conditionCompiler,
                        _database,
                        _cacheItemType,
                        _cacheProperties,
                        _xProperties,
                        _cachePermissions,
                        _serverConnection,
                        _errorLookup);
                }
            }

            // Either the shared predefined instance or a new one built for this call.
            return permission;
        }

        private List<DerivedRelationshipInfo> GetDerivedRelationshipInfosByItemType(ItemTypeInfo itemType)
        {
            return _derivedRelationshipInfoUnderDomainAccessControlQuery.Ask(
                    new DerivedRelationshipInfoUnderDomainAccessControlContext(itemType.Id));
        }

        /// <summary>
        /// Despite the field name, it compares Names, not Ids: x and y are equal when they are the
        /// same reference, or when both are non-null, have the same runtime type and have Names
        /// equal by ordinal comparison.
        /// </summary>
        private class ItemTypeInfoEqualityComparer : IEqualityComparer<ItemTypeInfo>
        {
            public bool Equals(ItemTypeInfo x, ItemTypeInfo y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (ReferenceEquals(x, null))
                {
                    return false;
                }

                if (ReferenceEquals(y, null))
                {
                    return false;
                }

                // An item type and an instance of a subclass with the same Name count as
                // different.
                if (x.GetType() != y.GetType())
                {
                    return false;
                }

                return string.Equals(x.Name, y.Name, StringComparison.Ordinal);
            }

            /// <summary>
            /// Equal items share a Name and so get the same hash, which keeps the comparer
            /// consistent; the type check in Equals only splits items within one hash bucket.
            /// </summary>
            public int GetHashCode(ItemTypeInfo obj)
            {
                // A null Name hashes to 0.
                return obj.Name?.GetHashCode() ?? 0;
            }
        }
    }
}

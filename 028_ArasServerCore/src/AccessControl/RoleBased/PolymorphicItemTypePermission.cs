/*
 * Builds the secured SQL function body for a polymorphic item type as a UNION ALL over the secured
 * functions of its morphs. ItemTypesOfPolymorphicItems lazily loads each morph from the item type
 * cache and orders the morphs by InstanceData; DependsOn exposes their names.
 * CreateSecuredFunctionWhenAllDependsOnExist builds the body once and reuses it after that.
 * BuildSecuredFunctionBody reads the polymorphic object's column list from sys.columns, and
 * GenerateRequestPart turns that list into one SELECT per morph. Every branch therefore has the
 * same columns in the same order, as UNION ALL requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.RoleBased
{
    internal class PolymorphicItemTypePermission : ItemTypeInfoItemTypePermission
    {
        /// <summary>
        /// Snapshot of one morph's item type; IsVersionable holds "1" or "0" and
        /// BuildSecuredFunctionBody compares it as text.
        /// </summary>
        protected struct ItemTypeOfPolymorphicItem
        {
            public string InstanceData;
            public string IsVersionable;
            public string Id;
            public string Name;
        }

        /// <summary>
        /// These names are matched exactly against the lowercased column names, so they must stay
        /// lowercase.
        /// </summary>
        private static readonly IReadOnlyCollection<string> VersionableItenTypeProperties =
            new List<string>
            {
                "effective_date",
                "release_date",
                "superseded_date",
            };

        private IReadOnlyCollection<string> _dependsOn;
        private string _securedFunctionBody;

        private readonly IDatabase _database;
        private readonly ICacheItemType _cacheItemType;

        /// <summary>
        /// Null until first read, and never rebuilt after that, so this instance does not see
        /// morphs added later.
        /// </summary>
        private IList<ItemTypeOfPolymorphicItem> _itemTypesOfPolymorphicItems;

        protected IList<ItemTypeOfPolymorphicItem> ItemTypesOfPolymorphicItems
        {
            get
            {
                if (_itemTypesOfPolymorphicItems == null)
                {
                    _itemTypesOfPolymorphicItems = new List<ItemTypeOfPolymorphicItem>();

                    foreach (string morphaeRelatedId in ItemType.MorphaeRelatedIds)
                    {
                        var relatedItemType = _cacheItemType.GetItemType(CriteriaType.Id, morphaeRelatedId);

                        _itemTypesOfPolymorphicItems.Add(new ItemTypeOfPolymorphicItem
                        {
                            Id = relatedItemType.Id,
                            InstanceData = relatedItemType.InstanceData,
                            IsVersionable = relatedItemType.IsVersionable ? "1" : "0",
                            Name = relatedItemType.Name,
                        });
                    }

                    // This InstanceData order fixes the order of the UNION ALL branches here and
                    // of the IF chain in the regenerating subclass.
                    _itemTypesOfPolymorphicItems = _itemTypesOfPolymorphicItems.OrderBy(i => i.InstanceData).ToList();
                }

                return _itemTypesOfPolymorphicItems;
            }
        }

        public override IReadOnlyCollection<string> DependsOn
        {
            get
            {
                // A set of morph names, built once on first read.
                return _dependsOn ?? (_dependsOn = ItemTypesOfPolymorphicItems.Select(it => it.Name).ToHashSet());
            }
        }

        public override bool IsMandatoryAccessControlSupported => false;

        internal PolymorphicItemTypePermission(ItemTypeInfo itemType, IDatabase database, ICacheItemType cacheItemType, ICacheProperties cacheProperties, IXProperties xProperties, ICachePermissions cachePermissions, IServerConnection serverConnection, IErrorLookup errorLookup)
            : base(itemType, null, null, database, cacheItemType, cacheProperties, xProperties, cachePermissions, serverConnection, errorLookup)
        {
            _database = database;
            _cacheItemType = cacheItemType;
        }

        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
        {
            // Once a non-blank body is cached, later calls reuse it without querying sys.columns
            // again.
            if (string.IsNullOrWhiteSpace(_securedFunctionBody))
            {
                _securedFunctionBody = BuildSecuredFunctionBody();
            }

            return new SecuredFunction(InstanceData, _securedFunctionBody);
        }

        private string BuildSecuredFunctionBody()
        {
            string sql;

            var parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@object_id", InnovatorDataType.String, "[innovator]." + _database.InnDatabase.QuoteName(InstanceData));
            // Column names come back lowercased and sorted by name. For an unknown object,
            // OBJECT_ID yields NULL and the list is empty, which leaves only ITEMTYPE and
            // id_$_permission in each SELECT.
            var allColumns = Database.InnDatabase
                .ExecuteSelectCommand("SELECT name FROM sys.columns WHERE object_id = OBJECT_ID(@object_id) ORDER BY name", parameters)
                .Enumerate()
                .Select(s => ((string)s["name"]).ToLowerInvariant()).ToList();

            parameters.Clear();

            // With no morphs, selecting from the innovator object with WHERE 1=0 still fixes the
            // result columns while returning no rows; ITEMTYPE and id_$_permission are NULL, and
            // the date columns are NULL because isVersionable is false.
            if (ItemTypesOfPolymorphicItems.Count == 0)
            {
                sql = GenerateRequestPart("[innovator]." + _database.InnDatabase.QuoteName(InstanceData), allColumns, false, "NULL", "NULL") + "\r\n" + "WHERE 1=0";
            }
            else
            {
                var sb = new StringBuilder();

                foreach (var item in ItemTypesOfPolymorphicItems)
                {
                    string instanceData = item.InstanceData;

                    if (sb.Length > 0)
                    {
                        sb.AppendWindowsLine();
                        sb.Append(" UNION ALL ");
                    }

                    string fullInstanceData = "[secured]." + _database.InnDatabase.QuoteName(instanceData);
                    bool isVersionable = string.Equals(item.IsVersionable, "1", StringComparison.Ordinal);

                    // The morph's id becomes a constant ITEMTYPE column, so each row records which
                    // morph it came from.
                    string itemTypeValue = "COALESCE ('" + _database.InnDatabase.QuoteValue(item.Id) + "', NULL)";
                    string idPermission = fullInstanceData + ".id_$_permission";

                    sb.Append(GenerateRequestPart(fullInstanceData, allColumns, isVersionable, itemTypeValue, idPermission));
                    // Appended directly after GenerateRequestPart's FROM target, this turns it
                    // into a call of the morph's table-valued secured function with the caller's
                    // parameters.
                    sb.Append("(@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs)");
                }

                sql = sb.ToString();
            }

            return sql;
        }

        private static string GenerateRequestPart(string fullInstanceData, List<string> properties, bool isVersionable, string itemTypeValue, string idPermission)
        {
            var sb = new StringBuilder();
            sb.Append("SELECT ");

            foreach (var prop in properties)
            {
                // The ITEMTYPE column is skipped here because it is appended separately from
                // itemTypeValue.
                if (string.Equals(prop, "itemtype", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Example for a non-versionable morph X with columns effective_date and id: this
                // yields NULL AS [effective_date] and X.[id] AS [id], followed by the ITEMTYPE and
                // id_$_permission columns and FROM X.
                var propSql = "[" + prop + "]";

                // EFFECTIVE_DATE, RELEASE_DATE and SUPERSEDED_DATE columns are defined on the only itemtypes (morphae) which are Versionable. They cannot be NULL if
                // they are defined as columns, and cannot be SELECTed if they aren't defined as columns.
                if (Array.Exists(VersionableItenTypeProperties.ToArray(), p => p == prop) && !isVersionable)
                {
                    sb.Append("NULL");
                }
                else
                {
                    sb.Append(fullInstanceData).Append('.').Append(propSql);
                }

                sb.Append(" AS ").Append(propSql).Append(", ");
            }

            sb.Append(itemTypeValue).Append(" AS ITEMTYPE,").Append(idPermission).Append(" AS id_$_permission")
                .Append(" FROM ").Append(fullInstanceData);

            return sb.ToString();
        }

        public static bool IsFileContainerItemsItemType(ItemTypeInfo itemType)
        {
            // Exact, case-sensitive name match.
            return itemType.Name.Equals("FileContainerItems", StringComparison.Ordinal);
        }

        public static bool IsLorrelinItemsItemType(ItemTypeInfo itemType)
        {
            return itemType.Name.Equals("LORRELINItems", StringComparison.Ordinal);
        }
    }
}

/*
 * Gives the change dates of metadata item types, each kind being a small sealed class that names
 * its item type and, optionally, a filter column. MetaDataDates reads the id and change date of
 * every matching item, and LastMetaDataDate keeps only the latest of them. Both can also give a
 * one-row query with its parameters, the MAX change date tagged with the class name, for the
 * caller to combine by UNION ALL. The cache key, the dependency region and GetGuidsItemDependsOn
 * all use the class name, so they refer to the same entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
    /// <summary>The metadata kinds whose dates <c>ICacheDates.GetItemsMetadata</c> serves, by name.</summary>
    internal enum CacheDatesType
    {
        ItemType,
        RelationshipType,
        Form,
        List,
        Identity,
        ClientMethod,
        ConfigurableUi,
        ConfigurableUiControl,
        ConfigurableUiCommand,
        PresentationConfiguration,
        CommandBarSection,
        ContentTypeByDocumentItemType,
        XClassificationTree,
        LifecycleState,
    }

    /// <summary>
    /// The change dates of every item of one item type, read from its table and cached under one
    /// key a type; a change to any item of that type drops the entry.
    /// </summary>
    [Serializable]
    public abstract class MetaDataDates<T> : ICacheable where T : MetaDataDates<T>, new()
    {
        /// <summary>
        /// Filled in the order the rows are read; the query has no ORDER BY.
        /// </summary>
        public List<MetaDataDate> Value { get; private set; } = new List<MetaDataDate>();

        protected abstract string ItemTypeName { get; }

        /// <summary>A column and value the rows must match, or null for every row.</summary>
        protected virtual (string Column, string Value)? Filter => null;

        /// <summary>
        /// The key holds the derived class name, so each kind has one entry, e.g. "MetaDataDates",
        /// "FormDates".
        /// </summary>
        public static ArrayList GetKey() => new ArrayList(2) { "MetaDataDates", typeof(T).Name };

        /// <summary>
        /// A static method cannot read the abstract ItemTypeName, so a throwaway instance is made
        /// to supply it.
        /// </summary>
        internal static string[] GetItemTypes() => [new T().ItemTypeName];

        /// <summary>
        /// The region is named after the derived class, the same name that GetGuidsItemDependsOn
        /// returns.
        /// </summary>
        protected static CacheItemTypeRegion Dependencies() => new CacheItemTypeRegion(GetItemTypes(), typeof(T).Name);

        public static T GetInstance(IInnovatorDatabase database)
        {
            var dates = new T();
            // The filter parameter takes its name from the class, so the SQL text and the
            // parameters built from that same name always agree.
            using var rs = database.ExecuteSelectCommand(
                "SELECT [id], [modified_on], [created_on] FROM " + database.GetTableName(dates.ItemTypeName) + dates.Where(typeof(T).Name),
                dates.FilterParams(typeof(T).Name));
            for (; !rs.Eof; rs.MoveNext())
            {
                dates.Value.Add(new MetaDataDate
                {
                    Id = rs.GetValue<string>("id"),
                    // An item never changed since it was made counts from its creation.
                    ModifiedOn = rs.GetValue<DateTime?>("modified_on") ?? rs.GetValue<DateTime>("created_on"),
                });
            }

            return dates;
        }

        /// <summary>
        /// A query of one row: the latest change of the type's items and the name of this kind,
        /// to be joined with the other kinds' queries by UNION ALL.
        /// </summary>
        public static string GetMaxModified(IInnovatorDatabase database) => MaxModified<T>(database);

        /// <summary>The parameters of <see cref="GetMaxModified"/>; their names are unique to this kind.</summary>
        public static InnovatorDBCommandParameterCollection GetParams() => Params<T>();

        internal static string MaxModified<TName>(IInnovatorDatabase database) =>
            "SELECT MAX(COALESCE([modified_on], [created_on])) AS [reloaded], @" + typeof(TName).Name + " AS [type_id] FROM "
            + database.GetTableName(new T().ItemTypeName) + new T().Where(typeof(TName).Name);

        internal static InnovatorDBCommandParameterCollection Params<TName>()
        {
            var parameters = new T().FilterParams(typeof(TName).Name);
            // The value of the type_id parameter is the class name, so each row of the combined
            // query says which kind it belongs to.
            parameters.Add("@" + typeof(TName).Name, InnovatorDataType.String, typeof(TName).Name);
            return parameters;
        }

        private string Where(string name) => Filter == null ? string.Empty : " WHERE [" + Filter.Value.Column + "]=@" + name + "_filter";

        private InnovatorDBCommandParameterCollection FilterParams(string name)
        {
            var parameters = new InnovatorDBCommandParameterCollection();
            if (Filter != null)
            {
                // The filter value, "JavaScript" for ClientMethodDates, goes in as a string
                // parameter and never into the SQL text.
                parameters.Add("@" + name + "_filter", InnovatorDataType.String, Filter.Value.Value);
            }

            return parameters;
        }

        public string[] GetGuidsItemDependsOn() => [typeof(T).Name];
    }

    /// <summary>The latest change date among the items of one item type, cached under one key.</summary>
    [Serializable]
    public abstract class LastMetaDataDate<T, TDates> : ICacheable where T : LastMetaDataDate<T, TDates>, new() where TDates : MetaDataDates<TDates>, new()
    {
        public DateTime Value { get; private set; }

        public static ArrayList GetKey() => new ArrayList(2) { "LastMetaDataDate", typeof(T).Name };

        /// <summary>
        /// The region uses the item types of TDates under the name of T, which is the name this
        /// entry's GetGuidsItemDependsOn returns.
        /// </summary>
        protected static CacheItemTypeRegion Dependencies() => new CacheItemTypeRegion(MetaDataDates<TDates>.GetItemTypes(), typeof(T).Name);

        /// <summary>DateTime.MinValue when the type has no items.</summary>
        public static T GetInstance(IInnovatorDatabase database)
        {
            // The dates are read straight from the database through MetaDataDates.GetInstance, not
            // from its cache entry, and then the largest ModifiedOn is kept.
            var dates = MetaDataDates<TDates>.GetInstance(database).Value;
            return new T { Value = dates.Count == 0 ? DateTime.MinValue : dates.Max(d => d.ModifiedOn) };
        }

        public static string GetMaxModified(IInnovatorDatabase database) => MetaDataDates<TDates>.MaxModified<T>(database);

        public static InnovatorDBCommandParameterCollection GetParams() => MetaDataDates<TDates>.Params<T>();

        public string[] GetGuidsItemDependsOn() => [typeof(T).Name];
    }

    [Serializable] public sealed class ItemTypeDates : MetaDataDates<ItemTypeDates> { protected override string ItemTypeName => "ItemType"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class RelationshipTypeDates : MetaDataDates<RelationshipTypeDates> { protected override string ItemTypeName => "RelationshipType"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class FormDates : MetaDataDates<FormDates> { protected override string ItemTypeName => "Form"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class ListDates : MetaDataDates<ListDates> { protected override string ItemTypeName => "List"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class IdentityDates : MetaDataDates<IdentityDates> { protected override string ItemTypeName => "Identity"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    /// <summary>
    /// Only JavaScript methods are counted, matching the client methods that ClientMethodInfo
    /// reads.
    /// </summary>
    [Serializable] public sealed class ClientMethodDates : MetaDataDates<ClientMethodDates> { protected override string ItemTypeName => "Method"; protected override (string Column, string Value)? Filter => ("method_type", "JavaScript"); public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class ConfigurableUiDates : MetaDataDates<ConfigurableUiDates> { protected override string ItemTypeName => "CommandBarItem"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class ConfigurableUiControlsDates : MetaDataDates<ConfigurableUiControlsDates> { protected override string ItemTypeName => "cui_Control"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class ConfigurableUiCommandDates : MetaDataDates<ConfigurableUiCommandDates> { protected override string ItemTypeName => "PresentationCommand"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class PresentationConfigurationDates : MetaDataDates<PresentationConfigurationDates> { protected override string ItemTypeName => "PresentationConfiguration"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class CommandBarSectionDates : MetaDataDates<CommandBarSectionDates> { protected override string ItemTypeName => "CommandBarSection"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class ContentTypeByDocumentItemTypeDates : MetaDataDates<ContentTypeByDocumentItemTypeDates> { protected override string ItemTypeName => "cmf_ContentType"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class XClassificationTreeDates : MetaDataDates<XClassificationTreeDates> { protected override string ItemTypeName => "xClassificationTree"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    [Serializable] public sealed class LifeCycleStateDates : MetaDataDates<LifeCycleStateDates> { protected override string ItemTypeName => "Life Cycle State"; public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    /// <summary>
    /// Its item type reaches a cache region through LastModifiedSearchModeDate, whose Dependencies
    /// reads this class's item types.
    /// </summary>
    [Serializable] public sealed class SearchModeDates : MetaDataDates<SearchModeDates> { protected override string ItemTypeName => "SearchMode"; }
    [Serializable] public sealed class LastModifiedSearchModeDate : LastMetaDataDate<LastModifiedSearchModeDate, SearchModeDates> { public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
    /// <summary>
    /// The latest change among JavaScript methods, using the table and filter of ClientMethodDates
    /// under its own name.
    /// </summary>
    [Serializable] public sealed class ClientMethodsDates : LastMetaDataDate<ClientMethodsDates, ClientMethodDates> { public static CacheItemTypeRegion GetItemTypeDependencies() => Dependencies(); }
}

/*
 * Supplies a fixed list of item type names as a read-only collection. DssSyncUpdate's shorter
 * constructor wraps an instance in NotSupportedItemTypesValidator, which reports any requested
 * item type whose name matches an entry here. Instances carry no state of their own: every
 * instance enumerates the same static array, so creating several is cheap and they always agree.
 * The names span metadata, security, forms and grids, life cycle, workflow, classification,
 * history, search, files and vaults, replication, conversion and packaging types.
 */
using System.Collections;
using System.Collections.Generic;

namespace Aras.Server.DataSynchronizationServices
{
    internal class NotSupportedItemTypes : IReadOnlyCollection<string>
    {
        /// <summary>
        /// Order and grouping carry no meaning: the validator looks names up with a
        /// case-insensitive comparer, so casing here does not matter for that check. Adding or
        /// removing a name changes which item types the validator rejects, for every instance at
        /// once, because the array is static. The array itself is never handed out, only
        /// enumerators over it, so callers cannot replace its elements through this class.
        /// </summary>
        private static readonly string[] UnsupportedItemTypeNames = 
        {
            "ItemType",
            "Item Action",
            "Item Report",
            "ItemPresentationConfiguration",

            "ItemType Life Cycle",
            "ItemType_xPropertyDefinition",

            "SystemEvent",
            "SystemEventHandler",
            "SystemEventLog",
            "SystemEventLogDescriptor",
            "Client Event",
            "Column Event",
            "Field Event",
            "Form Event",
            "Inherited Server Events",
            "Server Event",
            "Property",
            "Method",
            "Variable",

            "Action",
            "Allowed Permission",
            "Permission",
            "Permission_ExplicitDefine",
            "Permission_ItemClassification",
            "Permission_PropertyValue",
            "Can Add",

            "RelationshipType",
            "Relationship View",

            "Locale",
            "Language",

            "Form",
            "Form Event",
            "Grid",
            "Grid Column",
            "Grid Event",
            "Relationship Grid Event",
            "Configurable Grid Event",
            "Field",
            "Field Event",

            "Life Cycle Map",
            "Life Cycle State",
            "Life Cycle Transition",

            "Workflow",
            "Workflow Map",
            "Workflow Map Activity",
            "Workflow Map Path",
            "Workflow Map Path Post",
            "Workflow Map Path Pre",
            "Workflow Map Variable",
            "Workflow Process",
            "Workflow Process Activity",
            "Workflow Process Path",
            "Workflow Process Path Post",
            "Workflow Process Path Pre",
            "Workflow Process Variable",
            "Workflow Task",

            "View",
            "Relationship View",

            "TOC Access",
            "TOC View",

            "List",

            "ItemType_xPropertyDefinition",
            "xPropertyContainerItem",
            "xPropertyDefinition",
            "xClass",
            "xClass_Classification_Perm",
            "xClass_xProperty_Flatten",
            "xClass_xPropertyDefinition",
            "xClass_xPropValue_Perm",
            "xClassifiableItem_xClass",
            "xClassificationTree",
            "xClassificationTree_ItemType",

            "History",
            "History Action",
            "History Container",
            "History Template",
            "History Template Action",
            "History Template Where Used",
            "HistorySecureMessage",

            "Preference",
            "PreferenceTabTypes",
            "PreferenceTypes",

            "Revision",

            "Forum",
            "ForumItem",
            "ForumMessageGroup",
            "ForumMustViewBy",
            "ForumSearch",
            "ForumSharedWith",
            "ForumWantViewBy",

            "SavedSearch",
            "Search",
            "Search Center",
            "Search Criteria",
            "SearchMode",

            "Sequence",

            "UserMessage",
            "Base Notification Message",
            "LORRELIN Notification Message",
            "State Notification",

            "Alias",
            "SQL",
            "SQL Dependencies",
            "mp_MacCondition",
            "mp_MacPolicy",
            "mp_MacPolicyControlledType",
            "mp_MacPolicyExemptIdentity",
            "mp_PolicyAccessEnvAttribute",

            "Business Calendar Exception",
            "Business Calendar Year",

            "Dashboard",
            "Dashboard Chart",
            "CommandBarButton",

            "rb_ColumnDefinition",
            "rb_ColumnMapping",
            "rb_LocalStyle",
            "rb_LocalStyleDefinition",
            "rb_ParameterViewModel",
            "rb_QueryDefinitionParameterMap",
            "rb_TreeGridViewDefinition",
            "rb_TreeRowDefinition",
            "rb_TreeRowReference",
            "rb_UI_ActivateTgvdWizard",
            "rb_UI_CellEditor",
            "rb_UserInputDataSource",

            "qry_QueryDefinition",
            "qry_QueryItem",
            "qry_QueryItemSelectProperty",
            "qry_QueryItemSortProperty",
            "qry_QueryParameter",
            "qry_QueryReference",

            "Vault",
            "Located",

            "File",
            "SystemFileContainer",
            "FileContainerLocator",
            "FileGroup",
            "FileGroup File",
            "FileType",
            "FileContainerItems",

            "ReplicationRule",
            "ReplicationRuleFileType",
            "ReplicationRuleTargetVault",
            "ReplicationTxn",
            "ReplicationTxnLog",

            "ConversionRule",
            "ConversionRuleEventHandler",
            "ConversionRuleEventTemplate",
            "ConversionRuleFileType",
            "ConversionServer",
            "ConversionServerConverterType",
            "ConversionServerPriority",
            "ConversionTask",
            "ConversionTaskDependency",
            "ConversionTaskEventHandler",
            "ConversionTaskHandlerError",
            "ConversionTaskResult",

            "FileExchangePackage",
            "FileExchangePackageFile",
            "PackageDefinition",
            "PackageDependsOn",
            "PackageElement",
            "PackageGroup",
            "PackageReferencedElement"
        };

        /// <summary>
        /// Reports the array length directly, counting every entry as written.
        /// </summary>
        public int Count => UnsupportedItemTypeNames.Length;

        public IEnumerator<string> GetEnumerator()
        {
            // The cast selects the array's generic IEnumerable<string> implementation. Calling
            // GetEnumerator on the array itself yields the non-generic IEnumerator, which does not
            // convert to IEnumerator<string>.
            return ((IEnumerable<string>)UnsupportedItemTypeNames).GetEnumerator();
        }

        /// <summary>
        /// Explicit non-generic implementation required by IEnumerable; it walks the same array in
        /// the same order as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return UnsupportedItemTypeNames.GetEnumerator();
        }
    }
}

/*
 * Shared string literals for CMF server code: AML action names, item type and property names, flag
 * values, fixed item ids, and migration method and attribute names. Code compares these with
 * values read from AML or embeds them in AML text, so each value must match the stored name
 * exactly, including case and spaces. The schema definition handler builds its whole nested get
 * query from these names, so renaming a value changes what that query selects.
 */
namespace Aras.CMF.PublicAPI
{
    internal static class CmfMethodConstants
    {
        /// <summary>
        /// Boolean AML properties hold these one-character strings, not true or false, so compare
        /// them as strings.
        /// </summary>
        public const string BooleanTrue = "1";
        public const string BooleanFalse = "0";

        public const string LanguageEnglish = "en";

        /// <summary>
        /// Item type names used as AML type attributes; several contain spaces, and those spaces
        /// must be kept.
        /// </summary>
        public const string ItemTypeItemType = "ItemType";
        public const string ItemTypeRelationshipType = "RelationshipType";
        public const string ItemTypeProperty = "Property";
        public const string ItemTypeCanAdd = "Can Add";
        public const string ItemTypeAllowedPermission = "Allowed Permission";
        public const string ItemTypeIdentity = "Identity";
        public const string ItemTypePermission = "Permission";
        public const string ItemTypeClientEvent = "Client Event";
        public const string ItemTypeMorphae = "Morphae";
        public const string ItemTypeMethod = "Method";
        public const string ItemTypeItemAction = "Item Action";

        /// <summary>
        /// CMF item types: the constant names differ from the stored values (ItemTypeDocumentType
        /// is cmf_ContentType, ItemTypeDocumentElementType is cmf_ElementType), so search by value
        /// when tracing AML.
        /// </summary>
        public const string ItemTypeDocumentType = "cmf_ContentType";
        public const string ItemTypeDocumentElementType = "cmf_ElementType";
        public const string ItemTypeDocumentElementPropertyType = "cmf_PropertyType";
        public const string ItemTypeDocumentElementBindingType = "cmf_ElementBinding";
        public const string ItemTypeDocumentElementPropertyBindingType = "cmf_PropertyBinding";
        public const string ItemTypeElementAllowedPermission = "cmf_ElementAllowedPermission";
        public const string ItemTypePropertyAllowedPermission = "cmf_PropertyAllowedPermission";

        /// <summary>
        /// Property names used in select lists, property getters and setters; a change here changes
        /// every query built from them.
        /// </summary>
        public const string PropertyId = "id";
        public const string PropertyCanAdd = "can_add";
        public const string PropertyConfigId = "config_id";
        public const string PropertyCreatedById = "created_by_id";
        public const string PropertyDataLength = "data_length";
        public const string PropertyDataSource = "data_source";
        public const string PropertyDataType = "data_type";
        public const string PropertyDefaultValue = "default_value";
        public const string PropertyDescription = "description";
        public const string PropertyEnforceDiscovery = "enforce_discovery";
        public const string PropertyGeneratedType = "generated_type";
        public const string PropertyHideInAll = "hide_in_all";
        public const string PropertyIsCurrent = "is_current";
        public const string PropertyIsDefault = "is_default";
        public const string PropertyIsRelationship = "is_relationship";
        public const string PropertyIsRequired = "is_required";
        /// <summary>
        /// Holds is_keyed, not is_unique, so anything using this constant reads or writes is_keyed.
        /// </summary>
        public const string PropertyIsUnique = "is_keyed";
        public const string PropertyItemDeleteBehavior = "item_delete_behavior";
        public const string PropertyKeyedName = "keyed_name";
        public const string PropertyLabel = "label";
        public const string PropertyLabelPlural = "label_plural";
        public const string PropertyLinkedItemType = "linked_item_type";
        public const string PropertyName = "name";
        public const string PropertyNewRowMode = "new_row_mode";
        public const string PropertyOwnedById = "owned_by_id";
        public const string PropertyParent = "parent";
        public const string PropertyProperty = "property";
        public const string PropertyReadOnly = "read_only";
        public const string PropertyReferenceRequired = "reference_required";
        public const string PropertyReferenceType = "reference_type";
        public const string PropertyReferenceTypePropertyId = "reference_type_property_id";
        public const string PropertyRelatedId = "related_id";
        public const string PropertyRelationshipId = "relationship_id";
        public const string PropertySourceId = "source_id";
        public const string PropertyState = "state";
        public const string PropertyStoredLength = "stored_length";
        public const string PropertySynchronizationDirection = "synchronization_direction";
        /// <summary>
        /// Same value as BindingPropertyTrackingMode. The tracking mode handler returns this
        /// constant as its setting field name and writes the matching TRACKING_MODE column.
        /// </summary>
        public const string PropertyTrackingMode = "tracking_mode";
        public const string PropertyUseSourceAccess = "use_src_access";
        public const string PropertyClientEvent = "client_event";
        public const string PropertyItemBehavior = "item_behavior";
        public const string PropertyDefaultPermission = "default_permission";
        public const string PropertyPermissionId = "permission_id";
        public const string PropertyLockedById = "locked_by_id";
        public const string PropertySortOrder = "sort_order";

        /// <summary>
        /// A second group of property names, kept apart from the schema property names above;
        /// GeneratedPropertyRawValue is stored as plain value.
        /// </summary>
        public const string GeneratedPropertyReferenceId = "reference_id";
        public const string GeneratedPropertyParentReferenceId = "parent_reference_id";
        public const string GeneratedPropertyRawValue = "value";
        public const string GeneratedPropertyElementReferenceId = "element_reference_id";
        public const string GeneratedPropertyCmfStyle = "cmf_style";

        /// <summary>
        /// AML action attribute values. Comparisons such as getAction() against ActionDelete use C#
        /// string equality, which is exact and case-sensitive.
        /// </summary>
        public const string ActionGet = "get";
        public const string ActionAdd = "add";
        public const string ActionUpdate = "update";
        public const string ActionDelete = "delete";
        /// <summary>
        /// The delete path sets ActionEdit on element and property items after clearing their
        /// generated type.
        /// </summary>
        public const string ActionEdit = "edit";
        /// <summary>
        /// The schema handler passes ActionSkip when it applies the document type model, in both
        /// the delete and non-delete paths.
        /// </summary>
        public const string ActionSkip = "skip";

        /// <summary>
        /// data_type values a property can take.
        /// </summary>
        public const string DataTypeString = "string";
        public const string DataTypeText = "text";
        public const string DataTypeItem = "item";
        public const string DataTypeList = "list";

        /// <summary>
        /// Binding item property names; BindingPropertyTrackingMode repeats the value of
        /// PropertyTrackingMode.
        /// </summary>
        public const string BindingPropertyBoundItemId = "bound_item_id";
        public const string BindingPropertyBoundItemConfigId = "bound_item_config_id";
        public const string BindingPropertyTrackingMode = "tracking_mode";
        public const string BindingPropertyResolutionMode = "resolution_mode";
        
        public const string ClientEventOnShowItem = "OnShowItem";
        public const string ItemBehaviorFixed = "fixed";

        /// <summary>
        /// Fixed 32-character item ids. HardcodeActionRecalculateContentViews is compared with each
        /// Item Action's related id when a content type is deleted.
        /// </summary>
        public const string HardcodeItemTypeIdFile = "8052A558B9084D41B9F11805E464F443";
        public const string HardcodeItemTypeTrackingMode = "6198581CB5374300A5EA2BF2F628C546";
        public const string HardcodeItemResolutionMode = "7F4942C965574C6D9D939FDA1C170F06";
        public const string HardcodeIdentityWorld = "A73B655731924CD0B027E4F4D5FCC0A9";
        public const string HardcodeActionRecalculateContentViews = "AC5F2546AF2145158A28047A54577D0A";

        /// <summary>
        /// Method name matched against each client event's method when a content type is deleted;
        /// client events that match are removed.
        /// </summary>
        public const string SoftcodeMethodOnShowCmfContainer = "cmf_OnShowContainer";

        /// <summary>
        /// Attribute read from the request item: any non-empty value sends the schema handler to
        /// ApplyMigrationAction and skips schema regeneration.
        /// </summary>
        public const string MigrationAttributeAction = "method_action";
        public const string MigrationPropertyOldParent = "old_parent";
        public const string MigrationPropertyNewParent = "new_parent";
        public const string MigrationPropertyPropertyId = "property_id";
        public const string MigrationPropertyElementId = "element_id";
        public const string MigrationPropertyOldPermissionId = "old_permission_id";
        public const string MigrationPropertyDocumentId = "document_id";

        public const string MigrationMethodChangePropertyParent = "ChangePropertyParent";
        public const string MigrationMethodElementToProperties = "ConvertElementToProperties";
        public const string MigrationMethodPropertyToElement = "ConvertPropertyToElement";
        public const string MigrationMethodUpdatePermission = "UpdateDefaultPermission";

        /// <summary>
        /// The value ends with a trailing space.
        /// </summary>
        public const string MigrationPropertyToElementPrefix = "Element ";

        /// <summary>
        /// Fixed 32-character ids, used as given.
        /// </summary>
        public const string PolymorphicDocument = "EFC5E36233D541FDA5B23B7BD374653C";
        public const string PolymorphicElement = "FC1A83F673B542C7AC8EEC29F25C602E";
        public const string PolymorphicProperty = "D003393AB1E447B3A8D3B274CAA70F69";
    }
}

/*
 * Wraps a cmf_PropertyType item, which hangs off a document element type, and builds and maintains
 * the relationship type and item type generated for it on the document's linked item type.
 * PopulateSchemaImplementation creates that generated type on its first run, after validating the
 * data type and resolving the effective default permission, and queues the new type's ID; on later
 * runs it syncs the name, the permission list and the "value" property. The migration methods then
 * rewrite stored property rows. MigrationAddProperty backfills rows only after a creation pass
 * clears _migrationAdditionApplied, MigratePermissions compares the old and new effective
 * defaults, and MigrationChangeParent and MigrationConvertToElement move rows when the owning
 * element changes. The effective permission is the property's own default, else the element's,
 * else an EmptyPermissionException.
 */
using Aras.IOM;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aras.CMF.PublicAPI
{
    /// <summary>
    /// A relationship item whose source is a DocumentElementType; Element returns that source, so
    /// the document-level members below need the property to be attached to an element that belongs
    /// to a document.
    /// </summary>
    internal class DocumentElementPropertyType : RelationshipItemContext<DocumentElementType>
    {
        /// <summary>
        /// AllowedPermissions is bound to this instance and the cmf_PropertyAllowedPermission
        /// relationship, so RebindRecursive can move it with the item.
        /// </summary>
        public DocumentElementPropertyType() : base("cmf_PropertyType")
        {
            AllowedPermissions = new RelationshipItemCollection<PropertyAllowedPermission, DocumentElementPropertyType>(this, "cmf_PropertyAllowedPermission");
        }

        public DocumentPropertyDataType DataType
        {
            // The setter stores the enum member's name and the getter maps that stored string back
            // through GetEnumByValue, passing an empty string as the fallback argument.
            get { return MethodUtils.GetEnumByValue<DocumentPropertyDataType>(Item.getProperty("data_type", string.Empty), string.Empty); }
            set { Item.setProperty("data_type", value.ToString()); }
        }

        public int? DataLength
        {
            get
            {
                string property = Item.getProperty("data_length", string.Empty);
                // A missing or empty data_length reads as null; any other text is parsed with the
                // invariant culture, so "128" gives 128 and a non-numeric value makes int.Parse
                // throw a FormatException.
                return string.IsNullOrEmpty(property) ? (int?)null : int.Parse(property, CultureInfo.InvariantCulture);
            }
            set { Item.setProperty("data_length", value?.ToString()); }
        }

        public string Name
        {
            get { return Item.getProperty("name", string.Empty); }
            set { Item.setProperty("name", value); }
        }

        public string GeneratedLabelSingular
        {
            // Used by ChangeEnglishLabel when the generated relationship type is created or
            // renamed; a Name of "Title" gives "CMF Property Title" here and "CMF Properties
            // Title" below.
            get { return "CMF Property " + Name; }
        }

        public string GeneratedLabelPlural
        {
            get { return "CMF Properties " + Name; }
        }

        public string DefaultPermission
        {
            get { return Item.getProperty("default_permission", string.Empty); }
            set { Item.setProperty("default_permission", value); }
        }

        public DocumentElementType Element { get { return SourceID; } }

        public RelationshipItemCollection<PropertyAllowedPermission, DocumentElementPropertyType> AllowedPermissions { get; }

        /// <summary>
        /// Resolved on every read rather than cached. It needs a parent element and document, a
        /// stored generated_type ID, and a relationship type in the linked item type whose ItemType
        /// has that ID; if any of these is missing, it yields null.
        /// </summary>
        public ItemType GeneratedType
        {
            get
            {
                //Root object can stay reference without "parent"
                if (Element == null || Element.Document == null)
                    return null;

                string generatedTypeId = Item.getProperty("generated_type");
                RelationshipType generatedTypeRel = null;
                if (!string.IsNullOrEmpty(generatedTypeId))
                {
                    generatedTypeRel = Element.Document.LinkedItemType.RelationshipTypes.FirstOrDefault(rel => rel.ItemType.ID == generatedTypeId);
                }

                return generatedTypeRel == null ? null : generatedTypeRel.ItemType;
            }
            // The setter stores only the ID, so the getter finds the type only once its
            // relationship type is in LinkedItemType.RelationshipTypes.
            set { Item.setProperty("generated_type", value != null ? value.ID : null); }
        }

        /// <summary>
        /// Same lookup as the GeneratedType getter, but it returns the RelationshipType and has no
        /// null check on Element or Document, so it must only be called on an attached property.
        /// </summary>
        public RelationshipType GetGeneratedTypeRelationship()
        {
            string generatedTypeId = Item.getProperty("generated_type");
            if (string.IsNullOrEmpty(generatedTypeId))
                return null;

            return Element.Document.LinkedItemType.RelationshipTypes.FirstOrDefault(r => r.ItemType.ID == generatedTypeId);
        }

        /// <summary>
        /// Starts true. It is cleared when PopulateSchemaImplementation creates a new generated
        /// type, or when migrationParentDown has no old parent. MigrationAddProperty backfills only
        /// while it is false and sets it back to true, so the backfill runs once per clearing.
        /// </summary>
        private bool _migrationAdditionApplied = true;

        /// <summary>
        /// Validates the pair of DataType and DataLength, then maps it to the data type and data
        /// source that the generated "value" property gets. For example, a string with length 0 or
        /// null throws, and an integer with length 10 throws. The image type maps to "item" with a
        /// fixed data source; every other type uses the enum member's name and a null source.
        /// </summary>
        internal CompleteDataType CheckDataType()
        {
            if (DataType == DocumentPropertyDataType.@string && (DataLength == null || DataLength.Value <= 0))
            {
                throw new ArgumentException("Data Length must be positive integer value.");
            }

            if (DataType != DocumentPropertyDataType.@string && DataLength != null)
            {
                throw new ArgumentException("Data Length property can be used with data type String only.");
            }

            CompleteDataType dataType;
            if (DataType == DocumentPropertyDataType.image)
            {
                dataType = new CompleteDataType {
                    DataType = "item",
                    DataSource = "8052A558B9084D41B9F11805E464F443" //file
                };
            }
            else
            {
                dataType = new CompleteDataType {
                    DataType = DataType.ToString(),
                    DataSource = null,
                };
            }
            return dataType;
        }

        /// <summary>
        /// The base class rebinds itself first, then the permission collection is rebound to the
        /// same item, so both read from the new item.
        /// </summary>
        public override void RebindRecursive(Item item)
        {
            base.RebindRecursive(item);
            AllowedPermissions.RebindRecursive(item);
        }

        /// <summary>
        /// Either builds the generated relationship type and item type (when GeneratedType is null)
        /// or reconciles an existing one with the current name, permissions and data type. The
        /// create branch also arms the one-time row backfill and records the new type's ID in
        /// polymorphicQueue.PropertyTypes.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public void PopulateSchemaImplementation(PolymorphicQueue polymorphicQueue)
        {
            CompleteDataType validDataType;

            if (GeneratedType == null)
            {
                // Validation runs before any Context.New call, so an invalid type or length throws
                // before any generated items are created.
                validDataType = CheckDataType();

                // The relationship type and its item type both take the property's Name; that name
                // is what later AML queries in the migration methods use as the item type name.
                // The "value" property gets the validated type and source and a StoredLength of
                // DataLength, which is null for non-string types; element_reference_id is a
                // required 32-character string.
                RelationshipType generatedRelationshipType = Context.New<RelationshipType>("add", a => {
                    a.ID = MethodUtils.NewId();
                    a.Name = Name;
                    a.Description = "This was automatically generated for Content Modeling Framework.";
                    a.HideInAll = true;
                    a.ItemType = Context.New<ItemType>("add", __ => {
                        __.ID = MethodUtils.NewId();
                        __.Name = Name;
                        __.UseSourceAccess = false;
                        __.EnforceDiscovery = true;
                        __.IsRelationship = true;
                        __.Properties.Add(Context.New<Property>("add", ___ => {
                            ___.Name = "value";
                            ___.Label = "Raw Value";
                            ___.DataType = validDataType.DataType;
                            ___.DataSource = validDataType.DataSource;
                            ___.StoredLength = DataLength;
                            ___.IsRequired = false;
                        }));
                        __.Properties.Add(Context.New<Property>("add", ___ => { ___.Name = "element_reference_id"; ___.Label = "Reference ID of element"; ___.DataType = "string"; ___.StoredLength = 32; ___.IsRequired = true; ___.IsUnique = false; }));
                        __.Properties.Add(Context.New<Property>("add", ___ => { ___.Name = "cmf_style"; ___.Label = "cmf_Style"; ___.DataType = "text"; ___.IsRequired = false; }));
                        // define that the property type is relationship
                        __.CanAdd.Add(Context.New<CanAdd>("add", ___ => { ___.RelatedId = "A73B655731924CD0B027E4F4D5FCC0A9"; }));
                    });
                    a.ChangeEnglishLabel(this.GeneratedLabelSingular, this.GeneratedLabelPlural);
                });

                // Throws EmptyPermissionException when neither the property nor its element has a
                // default permission.
                string defaultPermission = getEffectivePermission(this.Element.DefaultPermission, this.DefaultPermission);
                // When the property has no default of its own, the element's allowed list is used,
                // otherwise the property's list. For example, with an empty property default,
                // element default P1 and element allowed [P2], the list becomes [P2, P1] with P1
                // as the default.
                var permissionIds = string.IsNullOrEmpty(this.DefaultPermission)
                    ? this.Element.AllowedPermissions.Select(p => p.RelatedId).ToList()
                    : this.AllowedPermissions.Select(p => p.RelatedId).ToList();

                //Check if the default permission is from the allowed permissions,
                //and add it to the generated type's allowed permissions
                if (!permissionIds.Contains(defaultPermission))
                    permissionIds.Add(defaultPermission);

                // Only entries equal to the effective default get IsDefault set.
                foreach (var permission in permissionIds)
                {
                    generatedRelationshipType.ItemType.Permissions.Add(Context.New<AllowedPermission>("add", a => {
                        a.RelatedId = permission;
                        a.IsDefault = permission == defaultPermission;
                    }));
                }

                // These steps run in order: the ID is stored here, the relationship type is
                // registered at the next step, and only then does reading GeneratedType.ID resolve
                // the type instead of returning null.
                this.GeneratedType = generatedRelationshipType.ItemType;

                Element.Document.LinkedItemType.RelationshipTypes.Add(generatedRelationshipType);

                // This item is marked for edit after generated_type was set on it.
                this.Item.setAction("edit");
                // Arms MigrationAddProperty, so the new type receives one row per existing element
                // row.
                _migrationAdditionApplied = false;
                polymorphicQueue.PropertyTypes.Add(this.GeneratedType.ID);
            }
            else
            {
                // Requires the generated relationship type to be present in the linked item type;
                // a null result here would fail on the Name access.
                RelationshipType generatedRelationshipType = GetGeneratedTypeRelationship();
                // A rename updates the relationship type, its item type and both labels together,
                // and marks both items for edit.
                if (generatedRelationshipType.Name != this.Name)
                {
                    generatedRelationshipType.Name = this.Name;
                    generatedRelationshipType.ItemType.Name = this.Name;
                    generatedRelationshipType.ChangeEnglishLabel(this.GeneratedLabelSingular, this.GeneratedLabelPlural);
                    generatedRelationshipType.Item.setAction("edit");
                    generatedRelationshipType.ItemType.Item.setAction("edit");
                }

                // Derives the permissions the same way as the create branch, so both branches
                // agree on the default and the list.
                string editedDefaultPermission = getEffectivePermission(this.Element.DefaultPermission, this.DefaultPermission);
                var editedPermissionIdList = string.IsNullOrEmpty(this.DefaultPermission)
                    ? this.Element.AllowedPermissions.Select(p => p.RelatedId).ToList()
                    : this.AllowedPermissions.Select(p => p.RelatedId).ToList();

                // First requires that the generated type already has a permission flagged as
                // default.
                string permissionIdDefault = this.GeneratedType.Permissions.First(p => p.IsDefault).ID;
                // SequenceEqual is order-sensitive, so the same set of IDs in a different order
                // also triggers the rebuild below.
                var permissionIdList = this.GeneratedType.Permissions.Select(p => p.RelatedId).ToList();

                //If the editedDefaultPermission is not equal to the one got from the database
                //or if the permissions fetched from the generated type are not the same as the
                //ones we just edited, remove all allowed permissions and the default permission.
                //Then headd all allowed permissions and the default permission.
                if (editedDefaultPermission != permissionIdDefault || !permissionIdList.SequenceEqual(editedPermissionIdList))
                {
                    //Check if the default permission is from the allowed permissions,
                    //and add it to the generated type's allowed permissions
                    if (!editedPermissionIdList.Contains(editedDefaultPermission))
                        editedPermissionIdList.Add(editedDefaultPermission);

                    // Clears every existing permission before re-adding, so the new list fully
                    // replaces the old one.
                    this.GeneratedType.Permissions.Delete(p => true);

                    foreach (var permission in editedPermissionIdList)
                    {
                        this.GeneratedType.Permissions.Add(Context.New<AllowedPermission>("add", a => {
                            a.RelatedId = permission;
                            a.IsDefault = permission == editedDefaultPermission;
                        }));
                    }

                    // The item type is marked for edit so its rebuilt permission relationships are
                    // applied with it.
                    generatedRelationshipType.ItemType.Item.setAction("edit");
                }

                // Validation runs again on every populate, so a length made invalid after creation
                // throws here too.
                CompleteDataType oldDataType = CheckDataType();
                Property value = generatedRelationshipType.ItemType.Properties.Single(p => p.Name == "value");
                // The data type and data source are replaced only when the type name differs,
                // while StoredLength is rewritten and the property is marked for edit on every
                // call.
                if (value.DataType != oldDataType.DataType)
                {
                    value.DataType = oldDataType.DataType;
                    value.DataSource = oldDataType.DataSource;
                }
                value.StoredLength = this.DataLength;
                value.Item.setAction("edit");
            }
        }

        /// <summary>
        /// The property's value takes precedence over the element's. For example, ("E1", "") gives
        /// E1, ("E1", "P1") gives P1, and two empty values throw.
        /// </summary>
        private static string getEffectivePermission(string elementPermission, string propertyPermission)
        {
            if (!string.IsNullOrEmpty(propertyPermission)) // Property has set permission
            {
                return propertyPermission;
            }
            if (!string.IsNullOrEmpty(elementPermission)) // Element has set permission
            {
                return elementPermission;
            }
            throw new EmptyPermissionException();
        }

        /// <summary>
        /// Thrown by getEffectivePermission and MigrationUpdateDefaultPermission when no default
        /// permission can be found.
        /// </summary>
        public class EmptyPermissionException : Exception
        {
            public EmptyPermissionException() : base("Document Element Property haven't got default permission.")
            {
            }

            public EmptyPermissionException(string message) : base(message)
            {
            }

            public EmptyPermissionException(string message, Exception ex) : base(message, ex)
            {
            }
        }

        /// <summary>
        /// RequestState may hold, under this property's ID, a string dictionary of earlier values;
        /// the entry is removed once read, so each saved state is used once. With no saved default,
        /// the old effective permission falls back to oldElementPermission. The default is changed
        /// only when the old and new effective permissions differ, and the backfill call always
        /// runs but does nothing unless armed.
        /// </summary>
        public void MigratePermissions(IContextState RequestState, string oldElementPermission)
        {
            string oldDefaultPermission = null;
            if (RequestState.Contains(ID))
            {
                ((Dictionary<string, string>)RequestState[ID])
                    .TryGetValue("default_permission", out oldDefaultPermission);
                RequestState.Remove(ID);
            }

            // Throws EmptyPermissionException when both old values are empty.
            string oldEffectivePermission = getEffectivePermission(oldElementPermission, oldDefaultPermission);

            string newEffectivePermission = getEffectivePermission(this.Element.DefaultPermission, this.DefaultPermission);

            if (oldEffectivePermission != newEffectivePermission)
            {
                this.MigrationChangeDefaultPermission(oldEffectivePermission, newEffectivePermission);
            }

            this.MigrationAddProperty(Element);
        }

        /// <summary>
        /// Clears the current default first (First throws if there is none), then flags an existing
        /// permission for newPermissionId or, if none matches, adds one as the new default.
        /// </summary>
        public void MigrationChangeDefaultPermission(string oldPermissionId, string newPermissionId)
        {
            AllowedPermission oldDefPermission = GeneratedType.Permissions.First(p => p.IsDefault);
            oldDefPermission.IsDefault = false;
            oldDefPermission.Item.setAction("edit");

            AllowedPermission newDefPermission = GeneratedType.Permissions.FirstOrDefault(p => p.RelatedId == newPermissionId);

            if (newDefPermission != null)
            {
                newDefPermission.IsDefault = true;
                newDefPermission.Item.setAction("edit");
            }
            else 
            {
                // The generated type is marked for edit so that the permission relationship added
                // next is applied with it.
                GeneratedType.Item.setAction ("edit");
                GeneratedType.Permissions.Add(Context.New<AllowedPermission>("add", a => {
                    a.RelatedId = newPermissionId;
                    a.IsDefault = true;
                }));
            }
        }

        /// <summary>
        /// Queries every item of the document's linked item type together with its rows of the
        /// element's item type. For each structure with at least one element row, it applies a
        /// single request that adds one row of this property's type per element row, copying
        /// reference_id into element_reference_id. It then sets the flag so that repeat calls do
        /// nothing.
        /// </summary>
        public void MigrationAddProperty(DocumentElementType parentElement)
        {
            if (!_migrationAdditionApplied)
            {
                string parentStructureName = parentElement.Document.LinkedItemType.Name;
                string parentElementName = parentElement.Name; 

                Item historyQuery = Context.Innovator.newItem(parentStructureName, "get");
                historyQuery.setAttribute("select", "id");
                Item elementQuery = Context.Innovator.newItem(parentElementName, "get");
                elementQuery.setAttribute("select", "reference_id");
                historyQuery.addRelationship(elementQuery);
                historyQuery = historyQuery.apply();

                for (int historyI = 0; historyI < historyQuery.getItemCount(); historyI++)
                {
                    Item historyVersion = historyQuery.getItemByIndex(historyI);

                    // The "skip" action leaves the structure item itself unchanged and lets the
                    // nested "add" relationships be processed.
                    Item historyUpdate = Context.Innovator.newItem(parentStructureName, "skip");
                    historyUpdate.setID(historyVersion.getID());

                    Item elementVersions = historyVersion.getRelationships(parentElementName);
                    int elementCount = elementVersions.getItemCount();
                    for (int elementI = 0; elementI < elementCount; elementI++)
                    {
                        Item element = Context.Innovator.newItem(this.Name, "add");
                        element.setProperty("element_reference_id", elementVersions.getItemByIndex(elementI).getProperty("reference_id"));
                        historyUpdate.addRelationship(element);
                    }
                    if (elementCount > 0)
                    {
                        historyUpdate.apply();
                    }
                }
                _migrationAdditionApplied = true;
            }
        }

        /// <summary>
        /// Replaces Old default permission with a new one
        /// </summary>
        /// <param name="documentId">If not null, does updates only on the specified document</param>
        /// <exception cref="EmptyPermissionException">The generated type has no default permission.</exception>
        public void MigrationUpdateDefaultPermission(string oldPermissionId, string documentId)
        {
            // Swaps the old permission for the type's current default in a single edit with a
            // where clause, doubling quotes inside the values. For example, old "AB" and document
            // "D1" give "([permission_id]='AB') and ([source_id]='D1')". A null old ID formats as
            // "[permission_id]=''".
            AllowedPermission defaultPermission = GeneratedType.Permissions.FirstOrDefault(p => p.IsDefault);
            if (defaultPermission == null)
            {
                throw new EmptyPermissionException();
            }

            string newPermissionId = defaultPermission.RelatedId;

            string whereSql = string.Format(CultureInfo.InvariantCulture, "[{0}]='{1}'", "permission_id", oldPermissionId?.Replace("'", "''"));

            if (!string.IsNullOrEmpty(documentId))
            {
                whereSql = string.Format(CultureInfo.InvariantCulture, "({0}) and ([{1}]='{2}')", whereSql, "source_id", documentId.Replace("'", "''"));
            }

            Item runSql = Context.Innovator.newItem(this.Name, "edit");
            runSql.setAttribute("where", whereSql);
            runSql.setProperty("permission_id", newPermissionId);
            runSql.apply();
        }

        /// <summary>
        /// Walks the old element path, in ElementsPath order, until it meets an element that is
        /// also on the new path, and lifts rows one level up per step. Reaching an element without
        /// a parent first wipes the generated table instead. It then walks the remaining new-path
        /// elements down, and finally re-points this property's source_id to newParent with a
        /// parameterized update.
        /// </summary>
        public void MigrationChangeParent(DocumentElementType newParent, IDatabase database)
        {
            InnovatorDatabase innDatabase = database.InnDatabase;

            List<DocumentElementType> oldPath = this.Element.ElementsPath;
            List<DocumentElementType> newPath = newParent.ElementsPath;
            DocumentElementType previousParent = this.Element;
            foreach (var element in oldPath)
            {
                if (newPath.Contains(element))
                {
                    break;
                }
                previousParent = element.Parent;
                if (element.Parent != null)
                {
                    Func<Item, Item> applyFunction = (Item item) => item.apply();
                    this.migrationParentUp(element.Name, element.Parent.Name, applyFunction);
                }
                else
                {
                    string thisTableName = database.GenerateTableName(this.GeneratedType.Name);
                    migrationParentClear(innDatabase, thisTableName);
                    break;
                }
            }

            // Keeps only the elements that are not already on the old path; each downward step
            // then uses the previously handled element as the old parent.
            newPath.RemoveAll(e => oldPath.Contains(e));
            newPath.Reverse();

            foreach (var element in newPath)
            {
                this.migrationParentDown(previousParent, element);
                previousParent = element;
            }

            // The IDs go in as typed parameters and the table name is quoted through QuoteName.
            InnovatorDBCommandParameterCollection storedProceduteParameterCollection = new InnovatorDBCommandParameterCollection();
            storedProceduteParameterCollection.Add("@sourceId", InnovatorDataType.Id, newParent.ID);
            storedProceduteParameterCollection.Add("@id", InnovatorDataType.Id, this.ID);

            // Change source_id from "item"/old_structure_id to new_structure_id
            innDatabase.ExecuteSQL(
                string.Format(CultureInfo.InvariantCulture, "update {0} set {1}=@sourceId where {2}=@id",
                    database.InnDatabase.QuoteName(database.GenerateTableName("cmf_PropertyType")), "source_id", "id"), storedProceduteParameterCollection);
        }

        /// <summary>
        /// Removes every row of the given table; it is only reached when the old path climbs to a
        /// root element without meeting the new path.
        /// </summary>
        private static void migrationParentClear(InnovatorDatabase database, string thisTableName)
        {
            database.ExecuteSQL(string.Format(CultureInfo.InvariantCulture, "delete from {0}", database.QuoteName(thisTableName)));
        }

        /// <summary>
        /// Step one maps each structure's element reference_id to its parent_reference_id. Step two
        /// re-points each property row to its element's parent; the first row per structure and
        /// parent is edited and later ones are deleted, so rows under sibling elements R1 and R2
        /// with parent P collapse to one row on P. Step three adds a row for each new-parent item
        /// in a structure that still lacks one. The lookups at the dictionary indexers require
        /// every property row's structure and reference to exist in the maps.
        /// </summary>
        internal void migrationParentUp(string oldParentName, string newParentName, Func<Item, Item> applyFunction)
        {
            Item getOldParents = Context.Innovator.newItem(oldParentName, "get");
            getOldParents.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
            getOldParents = applyFunction.Invoke(getOldParents);
            var sourceReferenceParentHashtable = new Dictionary<string, Dictionary<string, string>>();
            for (int i = 0; i < getOldParents.getItemCount(); i++)
            {
                Item currentParent = getOldParents.getItemByIndex(i);

                string sourceId = currentParent.getProperty("source_id");
                Dictionary<string, string> referenceParentHashtable;
                if (!sourceReferenceParentHashtable.TryGetValue(sourceId, out referenceParentHashtable))
                {
                    referenceParentHashtable = new Dictionary<string, string>();
                    sourceReferenceParentHashtable[sourceId] = referenceParentHashtable;
                }

                referenceParentHashtable[currentParent.getProperty("reference_id")] = currentParent.getProperty("parent_reference_id");
            }

            Item getProperties = Context.Innovator.newItem(this.Name, "get");
            getProperties.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", "id", "source_id", "element_reference_id"));
            getProperties = applyFunction.Invoke(getProperties);

            var existenceHashtable = new Dictionary<string, List<string>>();

            for (int i = 0; i < getProperties.getItemCount(); i++)
            {
                Item property = getProperties.getItemByIndex(i);

                string sourceId = property.getProperty("source_id");
                string parent = sourceReferenceParentHashtable[sourceId][property.getProperty("element_reference_id")];
                List<string> existenceList;
                if (!existenceHashtable.TryGetValue(sourceId, out existenceList))
                {
                    existenceList = new List<string>();
                    existenceHashtable[sourceId] = existenceList;
                }
                if (!existenceList.Contains(parent))
                {
                    Item propertyApply = Context.Innovator.newItem(this.Name, "edit");
                    propertyApply.setID(property.getID());
                    propertyApply.setProperty("element_reference_id", parent);
                    applyFunction.Invoke(propertyApply);
                    existenceList.Add(parent);
                }
                else
                {
                    Item propertyApply = Context.Innovator.newItem(this.Name, "delete");
                    propertyApply.setID(property.getID());
                    applyFunction.Invoke(propertyApply);
                }
            }

            Item getNewParents = Context.Innovator.newItem(newParentName, "get");
            getNewParents.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
            getNewParents = applyFunction.Invoke(getNewParents);

            for (int i = 0; i < getNewParents.getItemCount(); i++)
            {
                Item currentChild = getNewParents.getItemByIndex(i);
                string constSourceId = currentChild.getProperty("source_id");

                // This indexer requires the structure to have had at least one property row in
                // step two.
                if (!existenceHashtable[constSourceId].Contains(currentChild.getProperty("reference_id")))
                {
                    Item create = Context.Innovator.newItem(this.Name, "add");
                    create.setProperty("element_reference_id", currentChild.getProperty("reference_id"));
                    create.setProperty("source_id", currentChild.getProperty("source_id"));
                    applyFunction.Invoke(create);
                }
            }
        }

        /// <summary>
        /// Used for one downward step. Without an old parent, it re-arms and runs the backfill for
        /// newParent. Otherwise it builds a map from each old-parent reference to the references of
        /// its new-parent children. A property row whose element has children is copied, value,
        /// style and permission included, once per child, and the original row is deleted. A row
        /// whose element has no child gets a freshly created child element, empty rows for each of
        /// the new parent's properties, and is re-pointed to that child.
        /// </summary>
        [SuppressMessage("Aras.Security", "IA1000:Improper escaping of Special Elements used in an AML Query", Justification = "AML contains only inner values")]
        private void migrationParentDown(DocumentElementType oldParent, DocumentElementType newParent)
        {
            IDictionary<string, List<string>> newParentDictionary = new StringDictionaryWithNullKey<List<string>>();
            if (oldParent != null)
            {
                Item oldParentQuery = Context.Innovator.newItem(oldParent.Name, "get");
                oldParentQuery.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
                oldParentQuery = oldParentQuery.apply();
                for (int i = 0; i < oldParentQuery.getItemCount(); i++)
                {
                    Item parentWithChildren = oldParentQuery.getItemByIndex(i);
                    newParentDictionary[parentWithChildren.getProperty("reference_id")] = new List<string>();
                }

                Item newParentQuery = Context.Innovator.newItem(newParent.Name, "get");
                newParentQuery.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
                newParentQuery = newParentQuery.apply();
                for (int i = 0; i < newParentQuery.getItemCount(); i++)
                {
                    Item childrenWithParent = newParentQuery.getItemByIndex(i);
                    // Assumes every child's parent_reference_id is one of the old-parent
                    // references keyed above.
                    newParentDictionary[childrenWithParent.getProperty("parent_reference_id")].Add(childrenWithParent.getProperty("reference_id"));
                }

                Item getProperties = Context.Innovator.newItem(this.Name, "get");
                getProperties.setAttribute("select", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", "id", "source_id", "element_reference_id", "value", "cmf_style", "permission_id"));
                getProperties = getProperties.apply();
                for (int i = 0; i < getProperties.getItemCount(); i++)
                {
                    Item currentGrandchild = getProperties.getItemByIndex(i);

                    string sourceId = currentGrandchild.getProperty("source_id");
                    string value = currentGrandchild.getProperty("value");
                    string style = currentGrandchild.getProperty("cmf_style");
                    string permission = currentGrandchild.getProperty("permission_id");
                    List<string> grandparentIds = newParentDictionary[currentGrandchild.getProperty("element_reference_id")];
                    // For example, a row on element R1 whose children are C1 and C2 becomes two
                    // rows pointing at C1 and C2, and the row on R1 is removed.
                    if (grandparentIds.Count > 0)
                    {
                        StringBuilder createGrandchildAml = new StringBuilder();
                        // The add items are wrapped in one AML root so that all of them go out in
                        // a single applyAML call.
                        createGrandchildAml.AppendWindowsLine("<AML>");
                        foreach (var parentId in grandparentIds)
                        {
                            Item createGrandchild = Context.Innovator.newItem(this.Name, "add");
                            createGrandchild.setProperty("source_id", sourceId);
                            createGrandchild.setProperty("element_reference_id", parentId);
                            createGrandchild.setProperty("value", value);
                            createGrandchild.setProperty("cmf_style", style);
                            createGrandchild.setProperty("permission_id", permission);
                            createGrandchildAml.Append(createGrandchild.node.OuterXml);
                        }
                        createGrandchildAml.AppendWindowsLine("</AML>");
                        Context.Innovator.applyAML(createGrandchildAml.ToString());

                        Item grandchildToDelete = Context.Innovator.newItem(this.Name, "delete");
                        grandchildToDelete.setID(currentGrandchild.getID());
                        grandchildToDelete.apply();
                    }
                    else
                    {
                        // The new child's reference_id is generated here so the same value can be
                        // set on the property rows below.
                        string newGrandparentRefId = MethodUtils.NewId();

                        Item newGrandparent = Context.Innovator.newItem(newParent.Name, "add");
                        newGrandparent.setProperty("source_id", sourceId);
                        newGrandparent.setProperty("reference_id", newGrandparentRefId);
                        newGrandparent.setProperty("parent_reference_id", currentGrandchild.getProperty("element_reference_id"));
                        newGrandparent.apply();

                        StringBuilder createGrandchildrenAml = new StringBuilder();
                        createGrandchildrenAml.AppendWindowsLine("<AML>");
                        foreach (var newChild in newParent.Properties)
                        {
                            Item newGrandchild = Context.Innovator.newItem(newChild.Name, "add");
                            newGrandchild.setProperty("source_id", sourceId);
                            newGrandchild.setProperty("element_reference_id", newGrandparentRefId);
                            createGrandchildrenAml.Append(newGrandchild.node.OuterXml);
                        }
                        createGrandchildrenAml.AppendWindowsLine("</AML>");
                        Context.Innovator.applyAML(createGrandchildrenAml.ToString());

                        Item oldGrandchild = Context.Innovator.newItem(this.Name, "edit");
                        oldGrandchild.setID(currentGrandchild.getID());
                        oldGrandchild.setProperty("element_reference_id", newGrandparentRefId);
                        oldGrandchild.apply();
                    }
                }
            }
            else
            {
                this._migrationAdditionApplied = false;
                this.MigrationAddProperty(newParent);
            }
        }

        /// <summary>
        /// Creates a child element named "Element " plus the property name under the current
        /// element (for example, "Element Title"), copying the property's own default permission if
        /// it has one. It persists the element through an edit of the cmf_ContentType with a
        /// cmf_ElementType relationship, moves this property under it with MigrationChangeParent,
        /// and fixes the sort order.
        /// </summary>
        public void MigrationConvertToElement(IDatabase database)
        {
            DocumentElementType element = Context.New<DocumentElementType>("add", a => {
                a.Name = "Element " + this.Name;
                a.Parent = this.Element;
            });
            if (!string.IsNullOrEmpty(this.DefaultPermission))
            {
                element.DefaultPermission = this.DefaultPermission;
            }

            // The element is added to Document.Elements before the migration calls and removed
            // after them, so it is only present there while they run.
            this.Element.Document.Elements.Add(element);

            // The content type is applied with the action returned by
            // GetEditActionWithoutLockChange, carrying the new element as a relationship.
            Item changeStructure = Context.Innovator.newItem("cmf_ContentType", this.Element.Document.GetEditActionWithoutLockChange());
            changeStructure.setID(this.Element.Document.ID);
            Item newElement = Context.Innovator.newItem("cmf_ElementType", "add");
            newElement.setID(element.ID);
            newElement.setProperty("name", element.Name);
            newElement.setProperty("parent", element.Parent.ID);
            if (!string.IsNullOrEmpty(element.DefaultPermission))
            {
                newElement.setProperty("default_permission", element.DefaultPermission);
            }
            changeStructure.addRelationship(newElement);
            changeStructure.apply();

            this.MigrationChangeParent(element, database);
            this.Element.SetCorrectSortOrder();

            this.Element.Document.Elements.Remove(element);
        }

        /// <summary>
        /// Pairs a data type name with an optional data source ID; CheckDataType sets the source
        /// only for the image type.
        /// </summary>
        internal struct CompleteDataType
        {
            public string DataType;
            public string DataSource;
        }

        /// <summary>
        /// Name "Title" renders as Property type "Title".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Property type \"{0}\".", Name);
        }
    }
}

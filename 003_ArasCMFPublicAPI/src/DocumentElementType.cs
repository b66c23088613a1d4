/*
 * Wraps a cmf_ElementType item as one element in a content document's tree. Its properties read
 * and write item properties, while Parent, children and the generated item type are found by
 * searching the owning DocumentType's element list and its linked relationship types.
 * PopulateSchemaImplementation checks the parent chain for cycles, creates or renames the
 * generated relationship item type, reconciles its binding and then passes the work on to the
 * element's properties. MigrateElementParents compares parent ids saved in the request state with
 * the current parents. It then rewrites the parent_reference_id links in the generated tables, one
 * element at a time, through the nested MigrationPath. Sort order is cached after its first read
 * and is rewritten in steps of 128 when an element moves.
 */
namespace Aras.CMF.PublicAPI
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using Aras.Server.Core;

	/// <summary>
	/// Represents an element service data. Wraps <see cref="Item"/> with type "cmf_ElementType".
	/// </summary>
	internal class DocumentElementType : RelationshipItemContext<DocumentType>
	{
		/// <summary>
		/// Sort Order is a helper field. The value here is cached and might not be updated. Use <see cref="SortOrder"/> for safe access.
		/// </summary>
		private int? _sortOrder;

		/// <summary>
		/// Gets or sets the <see cref="DocumentElementType"/> name.
		/// </summary>
		/// <value><see cref="String.Empty"/> if name is not set.</value>
		public string Name
		{
			set
			{
				Item.setProperty("name", value);
			}

			get
			{
				// Falls back to an empty string when the item has no name, so the generated labels
				// and ToString never receive null.
				return Item.getProperty("name", string.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the sort order of this element. The value could be null if the element is new.
		/// </summary>
		/// <value>Sort order or null. Never null if <see cref="Item"/> is a cmf_ElementType item of non-draft type.</value>
		public int? SortOrder
		{
			set
			{
				// Caching the new value means the getter does not parse it again; setting null
				// clears both the cache and the item property, so the next read parses an absent
				// value and yields null.
				_sortOrder = value;
				Item.setProperty("sort_order", value != null ? value.Value.ToString(CultureInfo.InvariantCulture) : null);
			}

			get
			{
				// Parses sort_order only on the first read, or after null was set; later reads
				// return the cached number even if the item property is changed some other way.
				return _sortOrder ?? (_sortOrder = GetSortOrder());
			}
		}

		private int? GetSortOrder()
		{
			int sortOrder;
			// A missing or non-numeric sort_order yields null rather than an exception, so a new
			// element reads as unsorted.
			if (!int.TryParse(Item.getProperty("sort_order"), out sortOrder))
			{
				return null;
			}

			return sortOrder;
		}

		/// <summary>
		/// Gets <see cref="SortOrder"/> and guarantees an integer value obtained of nullable value.
		/// </summary>
		public int SortOrderNotNull
		{
			get
			{
				// An unsorted element counts as 0, which puts it below every stored order when
				// SetCorrectSortOrder takes the maximum over siblings.
				return SortOrder.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Gets the label for generated Item Type's singular name. Is also used for generated Relationship Type. Can't be null or empty.
		/// </summary>
		public string GeneratedLabelSingular
		{
			get
			{
				// The prefix keeps the label non-empty even when Name is empty; for example, the
				// name Section gives "CMF Element Section".
				return "CMF Element " + Name;
			}
		}

		/// <summary>
		/// Gets the label for generated Item Type's plural form. Is also used for generated Relationship Type. Can't be null or empty.
		/// </summary>
		public string GeneratedLabelPlural
		{
			get
			{
				return "CMF Elements " + Name;
			}
		}

		/// <summary>
		/// Gets or sets the default permission of the element.
		/// </summary>
		public string DefaultPermission
		{
			get
			{
				// Empty when unset; MigratePropertiesPermissions falls back to this value when the
				// request state holds no default permission.
				return Item.getProperty("default_permission", string.Empty);
			}

			set
			{
				Item.setProperty("default_permission", value);
			}
		}

		/// <summary>
		/// Gets the root <see cref="DocumentType"/> this element belongs to.
		/// </summary>
		public DocumentType Document
		{
			get
			{
				// The document is the source item of this relationship, so it is null while the
				// element is not attached to a DocumentType.
				return SourceID;
			}
		}

		/// <summary>
		/// Gets or sets the parent <see cref="DocumentElementType"/>.
		/// </summary>
		public DocumentElementType Parent
		{
			get
			{
				// The parent property stores only an id, which is resolved by a linear search of
				// the document's elements; an id that matches no element yields null, the same as
				// having no parent.
				string parentId = Item.getProperty("parent");
				return Document.Elements.FirstOrDefault(element => element.ID == parentId);
			}

			set
			{
				// Only the id is stored, so the getter finds the element again only if it belongs
				// to the same document.
				Item.setProperty("parent", value != null ? value.ID : null);
			}
		}

		/// <summary>
		/// Gets collection of child <see cref="DocumentElementType"/>s.
		/// </summary>
		public IEnumerable<DocumentElementType> GetChildren()
		{
			// The id is read once here, but the query is lazy: each enumeration scans
			// Document.Elements again and compares raw parent ids.
			string id = ID;
			return this.Document.Elements.Where(element => element.Item.getProperty("parent") == id);
		}

		/// <summary>
		/// Gets a chain of elements from the current element up to first element that has no parent.
		/// </summary>
		public List<DocumentElementType> ElementsPath
		{
			get
			{
				var path = new List<DocumentElementType>();
				// Follows Parent links until an element has no resolvable parent, so the list
				// starts with this element and ends at its top-level ancestor. The loop ends only
				// on a chain without a cycle, which CheckParent verifies.
				for (var element = this; element != null; element = element.Parent)
				{
					path.Add(element);
				}

				return path;
			}
		}

		/// <summary>
		/// Gets or sets generated <see cref="ItemType"/>.
		/// </summary>
		public ItemType GeneratedType
		{
			get
			{
				if (Document == null)
				{
					return null;
				}

				// The stored id is matched against the item types of the document's linked
				// relationship types, so an id written by the setter resolves here only after its
				// relationship type has been added there.
				string generatedTypeId = Item.getProperty("generated_type");
				RelationshipType generatedRelationshipType = null;

				if (!string.IsNullOrEmpty(generatedTypeId))
				{
					generatedRelationshipType =
						Document.LinkedItemType.RelationshipTypes.FirstOrDefault(rel => rel.ItemType.ID == generatedTypeId);
				}

				return generatedRelationshipType != null ? generatedRelationshipType.ItemType : null;
			}

			set
			{
				Item.setProperty("generated_type", value != null ? value.ID : null);
			}
		}

		/// <summary>
		/// Builds the ancestor chain as it stood before the pending parent changes. For an element
		/// listed in oldParents, the stored id is followed instead of the current Parent, and an
		/// empty stored id ends the chain. Example: with C now under D, oldParents[C] holding B's
		/// id, and B under A, the result for C is C, B, A.
		/// </summary>
		public List<DocumentElementType> GetObsoleteElementsPath(Dictionary<DocumentElementType, string> oldParents)
		{
			var path = new List<DocumentElementType>();
			DocumentElementType current = this;

			while (current != null)
			{
				path.Add(current);

				string replaceId;
				if (!oldParents.TryGetValue(current, out replaceId))
				{
					current = current.Parent;
				}
				else
				{
					// First throws if a stored id names no element of the document.
					current = string.IsNullOrEmpty(replaceId) ? null : current.Document.Elements.First(e => e.ID == replaceId);
				}
			}

			return path;
		}

		/// <summary>
		/// Gets a <see cref="RelationshipType"/> within the root <see cref="Document"/> context related to the element.
		/// </summary>
		/// <returns>RelationshipType instance or null if not found.</returns>
		public RelationshipType GetGeneratedTypeRelationship()
		{
			string generatedTypeId = Item.getProperty("generated_type");
			if (string.IsNullOrEmpty(generatedTypeId))
			{
				return null;
			}

			return Document.LinkedItemType.RelationshipTypes.FirstOrDefault(r => r.ItemType.ID == generatedTypeId);
		}

		/// <summary>
		/// Gets the collection of <see cref="DocumentElementPropertyType"/> elements relationships that belong to the element.
		/// </summary>
		public RelationshipItemCollection<DocumentElementPropertyType, DocumentElementType> Properties { get; }

		/// <summary>
		/// Gets the collection of <see cref="DocumentElementBindingType"/> elements relationships that belong to the element.
		/// </summary>
		public RelationshipItemCollection<DocumentElementBindingType, DocumentElementType> Bindings { get; }

		/// <summary>
		/// Gets the collection with items of type <see cref="ElementAllowedPermission"/>.
		/// </summary>
		public RelationshipItemCollection<ElementAllowedPermission, DocumentElementType> AllowedPermissions { get; }

		/// <summary>
		/// Gets the first binding if any or null otherwise. Sets the binding for element and
		/// never appends several bindings: element has only single binding of possibly many.
		/// </summary>
		public DocumentElementBindingType Binding
		{
			get
			{
				return Bindings.FirstOrDefault();
			}

			set
			{
				if (value != null)
				{
					if (Bindings.Count == 0)
					{
						Bindings.Add(value);
					}
					else
					{
						Bindings[0] = value;
					}
				}
				else
				{
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentElementType" /> class.
		/// </summary>
		public DocumentElementType()
			: base("cmf_ElementType")
		{
			// Each collection loads its relationships from the item on first access, so building
			// the element runs no query.
			Properties = new RelationshipItemCollection<DocumentElementPropertyType, DocumentElementType>(this, "cmf_PropertyType");
			Bindings = new RelationshipItemCollection<DocumentElementBindingType, DocumentElementType>(this, "cmf_ElementBinding");
			AllowedPermissions = new RelationshipItemCollection<ElementAllowedPermission, DocumentElementType>(this, "cmf_ElementAllowedPermission");
		}

		/// <summary>
		/// Re-binds the <paramref name="item"/> and all child collections recursively.
		/// </summary>
		/// <param name="item">The item to be bound as itself. Method does not check if the item is of proper type.</param>
		public override void RebindRecursive(Aras.IOM.Item item)
		{
			// The element is rebound first; each collection then looks up its own relationship
			// type on the same item.
			base.RebindRecursive(item);

			Properties.RebindRecursive(item);
			Bindings.RebindRecursive(item);
			AllowedPermissions.RebindRecursive(item);
		}

		/// <summary>
		/// Generates or adjusts the item type representing the content type.
		/// </summary>
		public void PopulateSchemaImplementation(PolymorphicQueue polymorphicQueue)
		{
			// Throws SelfParentException before any schema change if the parent chain loops.
			CheckParent(new List<DocumentElementType>());

			if (GeneratedType == null)
			{
				// The relationship type and its item type both take the element's name. The item
				// type gets two string properties of length 32: a required reference_id and an
				// optional parent_reference_id. The migration code joins these to link rows of a
				// child element to rows of its parent element.
				RelationshipType relationType = Context.New<RelationshipType>(
					"add",
					a =>
					{
					a.ID = MethodUtils.NewId();
					a.Name = this.Name;
					a.Description = "This was automatically generated for Content Modeling Framework.";
					a.HideInAll = true;
					a.ItemType = Context.New<ItemType>(
						"add",
						__ =>
						{
							__.ID = MethodUtils.NewId();
							__.Name = this.Name;
							__.UseSourceAccess = true;
							__.AllowPrivatePermission = false;
							__.EnforceDiscovery = true;
							__.IsRelationship = true;

							__.Properties.Add(Context.New<Property>(
								"add",
								___ =>
								{
									___.Name = "reference_id";
									___.Label = "Reference ID";
									___.DataType = "string";
									___.StoredLength = 32;
									___.IsRequired = true;
									___.IsUnique = false;
								}));

							__.Properties.Add(Context.New<Property>(
								"add",
								___ =>
								{
									___.Name = "parent_reference_id";
									___.Label = "Reference ID of parent element";
									___.DataType = "string";
									___.StoredLength = 32;
									___.IsRequired = false;
								}));
						});

					a.ChangeEnglishLabel(this.GeneratedLabelSingular, this.GeneratedLabelPlural);
				});

				// The setter stores only the id, and GeneratedType reads it back through the
				// document's relationship types, so the Add below must happen before GeneratedType
				// is read again.
				this.GeneratedType = relationType.ItemType;

				Document.LinkedItemType.RelationshipTypes.Add(relationType);
				// Marks the element item itself for edit so that the new generated_type value is
				// saved.
				Item.setAction("edit");

				polymorphicQueue.ElementTypes.Add(GeneratedType.ID);
			}
			else
			{
				// An existing generated type is renamed and relabelled only when the element's
				// name has changed; then both the relationship type and its item type are marked
				// for edit.
				RelationshipType generatedRelationship = GetGeneratedTypeRelationship();

				if (generatedRelationship.Name != this.Name)
				{
					generatedRelationship.Name = this.Name;
					generatedRelationship.ItemType.Name = this.Name;
					generatedRelationship.ChangeEnglishLabel(this.GeneratedLabelSingular, this.GeneratedLabelPlural);

					generatedRelationship.Item.setAction("edit");
					generatedRelationship.ItemType.Item.setAction("edit");
				}
			}

			// Reconciles the binding with the bound_item_id property of the generated type. A
			// binding without the property is added, the property without a binding is removed,
			// and when both exist the binding is updated; when neither exists nothing happens.
			bool hasBinding = Binding != null;
			bool hasBoundProperty = GeneratedType.Properties.FirstOrDefault(p => p.Name == "bound_item_id") != null;

			if (hasBinding && !hasBoundProperty)
			{
				Binding.AddBinding();
			}
			else if (!hasBinding && hasBoundProperty)
			{
				DocumentElementBindingType.RemoveBinding(GeneratedType);
			}
			else if (hasBinding)
			{
				Binding.UpdateBinding();
			}

			// Runs after the element's generated type has been created or renamed.
			foreach (DocumentElementPropertyType property in Properties)
			{
				property.PopulateSchemaImplementation(polymorphicQueue);
			}
		}

		/// <summary>
		/// Ensures the current element chain of parents from the current element up to last without parent has no recurrent parenting.
		/// </summary>
		/// <param name="elements">The elements checked before for parent circumstance. This method called recursively.</param>
		/// <exception cref="SelfParentException">Thrown if recurrent parenting occurs (impossible).</exception>
		public void CheckParent(List<DocumentElementType> elements)
		{
			// The list holds the chain walked so far, and meeting this element again means a
			// cycle. The element is appended once more so that the message shows the closing link;
			// for example, A with parent B and B with parent A gives "A > B > A."
			if (elements.Contains(this))
			{
				elements.Add(this);
				throw new SelfParentException(elements);
			}

			DocumentElementType currentParent = Parent;
			if (currentParent != null)
			{
				// An element is added only when it has a parent, so a top-level element ends the
				// walk without changing the list.
				elements.Add(this);
				currentParent.CheckParent(elements);
			}
		}

		public void MigratePropertiesPermissions(IContextState requestState)
		{
			string parentDefaultPermission = null;
			// The request state is keyed by element id and holds string values saved earlier. A
			// stored default_permission takes precedence, and an empty or missing value falls back
			// to the current DefaultPermission.
			if (requestState.Contains(ID))
			{
				var stateData = (Dictionary<string, string>)requestState[ID];
				stateData.TryGetValue("default_permission", out parentDefaultPermission);
			}

			if (string.IsNullOrEmpty(parentDefaultPermission))
			{
				parentDefaultPermission = DefaultPermission;
			}

			foreach (DocumentElementPropertyType property in Properties)
			{
				property.MigratePermissions(requestState, parentDefaultPermission);
			}
		}

		/// <summary>
		/// Each element whose request state stores a parent id becomes a pending move: the stored
		/// id is treated as the old parent and Parent as the new one. Elements whose state lacks
		/// sort_order have their order recalculated after they move.
		/// </summary>
		public static void MigrateElementParents(ICollection<DocumentElementType> elements, IDatabase database, IContextState requestState)
		{
			// no elements
			if (elements.Count == 0)
			{
				return;
			}

			var newParents = new Dictionary<DocumentElementType, string>();
			var sortOrderMissing = new List<DocumentElementType>();

			foreach (DocumentElementType element in elements)
			{
				if (requestState.Contains(element.ID))
				{
					var stateData = (Dictionary<string, string>)requestState[element.ID];

					string parent;
					if (stateData.TryGetValue("parent", out parent))
					{
						newParents[element] = parent;
					}

					if (!stateData.ContainsKey("sort_order"))
					{
						sortOrderMissing.Add(element);
					}
				}
			}

			// Drops entries whose stored parent equals the current one; a null current parent
			// matches a null or empty stored id. ToList copies the keys so that entries can be
			// removed inside the loop.
			foreach (DocumentElementType test in newParents.Keys.ToList())
			{
				if (test.Parent == null ? string.IsNullOrEmpty(newParents[test]) : test.Parent.ID == newParents[test])
				{
					newParents.Remove(test);
				}
			}

			// no elements
			if (newParents.Count == 0)
			{
				return;
			}

			InnovatorDatabase innovatorDb = database.InnDatabase;
			Dictionary<DocumentElementType, string> generatedTableNames = new Dictionary<DocumentElementType, string>();

			// Table names are computed for every element of the document, because a move may climb
			// through any ancestor's table; this requires every element to have a generated type.
			DocumentType document = elements.First().Document;
			foreach (DocumentElementType element in document.Elements)
			{
				generatedTableNames[element] = database.GenerateTableName(element.GeneratedType.Name);
			}

			// Every pass rebuilds all obsolete paths, because a move that has been applied is
			// removed from newParents and its current Parent then counts in the paths of the
			// others. Exactly one move is applied per pass until none remain.
			do
			{
				var allPaths = new Dictionary<DocumentElementType, List<DocumentElementType>>();

				foreach (DocumentElementType element in document.Elements)
				{
					allPaths[element] = element.GetObsoleteElementsPath(newParents);
				}

				var paths = new List<MigrationPath>();
				foreach (DocumentElementType element in newParents.Keys)
				{
					paths.Add(new MigrationPath(element, newParents[element], allPaths));
				}

				MigrationPath considered = MigrationPath.SelectNextToApply(paths);
				considered.Apply(innovatorDb, generatedTableNames, newParents, sortOrderMissing.Contains(considered.Element));
				newParents.Remove(considered.Element);
			}
			while (newParents.Count > 0);
		}

		/// <summary>
		/// Makes every row of the table top-level by clearing its parent_reference_id.
		/// </summary>
		private static void MigrationParentClear(InnovatorDatabase database, string thisTableName)
		{
			database.ExecuteSQL(string.Format(
				CultureInfo.InvariantCulture,
				"update {0} set [{1}] = NULL",
				database.QuoteName(thisTableName),
				"parent_reference_id"));
		}

		/// <summary>
		/// Moves every child row up one level. A child row whose parent_reference_id equals a
		/// parent row's reference_id takes over that row's parent_reference_id, so it then points
		/// at the grandparent row.
		/// </summary>
		private static void MigrationParentUp(InnovatorDatabase database, string thisTableName, string parentTableName)
		{
			database.ExecuteSQL(string.Format(
					CultureInfo.InvariantCulture,
					"update tableChild set [{2}] = tableParent.[{2}]" +
					" from innovator.{0} tableChild inner join innovator.{1} tableParent on tableChild.[{2}] = tableParent.[{3}]",
					database.QuoteName(thisTableName),
					database.QuoteName(parentTableName),
					"parent_reference_id",
					"reference_id"));
		}

		/// <summary>
		/// Moves every row of the element down one level under newParent. For each row, a newParent
		/// row with the same parent_reference_id is reused or created, and the row is pointed at
		/// that row's reference_id. Item types are queried by element name because the generated
		/// item types carry the element names.
		/// </summary>
		private static void MigrationParentDown(DocumentElementType element, DocumentElementType newParent)
		{
			ItemObjectContext context = element.Context;

			IOM.Item items = element.Context.Innovator.newItem(element.Name, "get");
			items.setAttribute(
				"select",
				string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
			items = items.apply();
			if (items.getItemCount() == 0)
			{
				// No rows of the element exist, so there is nothing to move.
				return;
			}

			IOM.Item parents = context.Innovator.newItem(newParent.Name, "get");
			parents.setAttribute(
				"select",
				string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", "id", "source_id", "reference_id", "parent_reference_id"));
			parents = parents.apply();

			// Maps an old parent reference to the first newParent row found under it, so that
			// children sharing that reference end up under a single new row.
			IDictionary<string, string> parentsMap = new StringDictionaryWithNullKey<string>();
			for (int refIndex = 0; refIndex < parents.getItemCount(); refIndex++)
			{
				IOM.Item parent = parents.getItemByIndex(refIndex);
				string refParentId = parent.getProperty("parent_reference_id");
				if (!parentsMap.ContainsKey(refParentId))
				{
					parentsMap[refParentId] = parent.getProperty("reference_id");
				}
			}

			for (int i = 0; i < items.getItemCount(); i++)
			{
				IOM.Item item = items.getItemByIndex(i);
				string refParentId = item.getProperty("parent_reference_id");
				string sourceId = item.getProperty("source_id");

				string newReferenceId;
				// When no newParent row exists under this reference yet, one is created with the
				// child's source_id and the same parent reference. It is recorded in the map for
				// later rows and gets one row per newParent property, linked by
				// element_reference_id.
				if (!parentsMap.TryGetValue(refParentId, out newReferenceId))
				{
					newReferenceId = MethodUtils.NewId();

					IOM.Item newParentItem = context.Innovator.newItem(newParent.Name, "add");
					newParentItem.setProperty("source_id", sourceId);
					newParentItem.setProperty("reference_id", newReferenceId);
					newParentItem.setProperty("parent_reference_id", refParentId);
					newParentItem.apply();
					parentsMap[refParentId] = newReferenceId;

					foreach (DocumentElementPropertyType property in newParent.Properties)
					{
						IOM.Item propertyItem = context.Innovator.newItem(property.Name, "add");
						propertyItem.setProperty("source_id", sourceId);
						propertyItem.setProperty("element_reference_id", newReferenceId);
						propertyItem.apply();
					}
				}

				IOM.Item editItem = context.Innovator.newItem(element.Name, "edit");
				editItem.setID(item.getID());
				editItem.setProperty("parent_reference_id", newReferenceId);
				editItem.apply();
			}
		}

		[SuppressMessage("Aras.Security", "IA1000:Improper escaping of Special Elements used in an AML Query", Justification = "AML contains only inner values")]
		internal void SetCorrectSortOrder()
		{
			// Places this element right after its last sibling. The base order is the highest
			// sibling order, or the parent's order when there are no siblings, or 0 at top level.
			string parentId = Item.getProperty("parent");
			List<DocumentElementType> allSiblings = Document.Elements.Where(element => element.Item.getProperty("parent") == parentId).ToList();
			allSiblings.Remove(this);

			int previousSortOrder;
			if (allSiblings.Count > 0)
			{
				previousSortOrder = allSiblings.Max(e => e.SortOrderNotNull);
			}
			else
			{
				previousSortOrder = string.IsNullOrEmpty(parentId) ? 0 : this.Parent.SortOrderNotNull;
			}

			// Orders are compared across the whole document, so any element above the base may
			// have to move; elements without an order never match the comparison.
			var lastSiblings = Document.Elements.Where(e => e.SortOrder > previousSortOrder).OrderBy(e => e.SortOrder).ToList();
			lastSiblings.Remove(this);

			var updateCommands = new StringBuilder("<AML>");
			IOM.Innovator innovator = Context.Innovator;

			// Example: siblings up to 256 and later elements at 300 and 512 give this element 384.
			// Because 300 is not above 384, the later elements are renumbered to 512 and 640. If
			// the smallest later order were above 384, no other element would change.
			int currentOrder = previousSortOrder + 128;
			// Locked items get the update action and others get edit; all changes go to the server
			// in one AML batch.
			IOM.Item updateItem = innovator.newItem("cmf_ElementType", IsLocked ? "update" : "edit");
			updateItem.setID(ID);
			updateItem.setProperty("sort_order", currentOrder.ToString(CultureInfo.InvariantCulture));
			updateCommands.Append(updateItem.node.OuterXml);

			if (lastSiblings.Count > 0)
			{
				if (lastSiblings.Min(e => e.SortOrder) <= currentOrder)
				{
					foreach (DocumentElementType sibling in lastSiblings)
					{
						currentOrder = currentOrder + 128;
						updateItem = innovator.newItem("cmf_ElementType", sibling.IsLocked ? "update" : "edit");
						updateItem.setID(sibling.ID);
						updateItem.setProperty("sort_order", currentOrder.ToString(CultureInfo.InvariantCulture));
						updateCommands.Append(updateItem.node.OuterXml);
					}
				}
			}

			updateCommands.Append("</AML>");
			innovator.applyAML(updateCommands.ToString());
		}

		public void MigrationConvertToProperties(IDatabase database)
		{
			// Only an element that has a parent and no children can be folded into its parent.
			// Each property is moved to the parent, and then this element is deleted as a
			// relationship of its cmf_ContentType item in a single apply.
			if (GetChildren().Any())
			{
				throw new HasChildrenException();
			}

			if (Parent == null)
			{
				throw new NoParentException();
			}

			foreach (DocumentElementPropertyType property in Properties)
			{
				property.MigrationChangeParent(Parent, database);
			}

			IOM.Item document = Context.Innovator.newItem("cmf_ContentType", Document.GetEditActionWithoutLockChange());
			document.setID(Document.ID);

			IOM.Item item = Context.Innovator.newItem("cmf_ElementType", "delete");
			item.setID(ID);
			document.addRelationship(item);

			document.apply();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Element type \"{0}\".", Name);
		}

		/// <summary>
		/// One pending parent change, split into steps over the old hierarchy. _pathUp lists the
		/// old ancestors to climb out of, up to a common ancestor with the new parent. _pathDown
		/// lists the new ancestors to descend into, top-most first.
		/// </summary>
		private class MigrationPath
		{
			private readonly DocumentElementType _oldParent;
			private readonly DocumentElementType _newParent;
			private readonly List<DocumentElementType> _pathUp = new List<DocumentElementType>();
			private readonly List<DocumentElementType> _pathDown = new List<DocumentElementType>();
			private readonly bool _isCyclic;

			public DocumentElementType Element { get; }

			public MigrationPath(DocumentElementType element, string oldParentId, Dictionary<DocumentElementType, List<DocumentElementType>> obsoletePaths)
			{
				this.Element = element;
				this._oldParent = !string.IsNullOrEmpty(oldParentId) ? element.Document.Elements.First(e => e.ID == oldParentId) : null;
				this._newParent = element.Parent;

				// A move is cyclic when the new parent currently sits below the element in the old
				// hierarchy; SelectNextToApply orders such moves after the others.
				this._isCyclic = this._newParent != null && obsoletePaths[this._newParent].Contains(element);

				var oldPath = this._oldParent != null ? new List<DocumentElementType>(obsoletePaths[this._oldParent]) : new List<DocumentElementType>();
				var newPath = this._newParent != null ? new List<DocumentElementType>(obsoletePaths[this._newParent]) : new List<DocumentElementType>();

				// NOTE: "not null" validation is skipped!

				foreach (DocumentElementType oldE in oldPath)
				{
					// Example: with old parent B under A and new parent D under A, the climb stops
					// at A, giving _pathUp B; removing the shared A from D, A and reversing gives
					// _pathDown D.
					if (newPath.Contains(oldE))
					{
						break;
					}

					this._pathUp.Add(oldE);
				}

				newPath.RemoveAll(e => oldPath.Contains(e));
				newPath.Reverse();

				foreach (DocumentElementType newE in newPath)
				{
					this._pathDown.Add(newE);
				}
			}

			[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
			public void Apply(InnovatorDatabase db, Dictionary<DocumentElementType, string> generatedTableNames, Dictionary<DocumentElementType, string> elementsToChangeParent, bool recalculateSortOrder)
			{
				string tempParentId;
				// Finds the first climb step whose parent in the old hierarchy is null, that is, a
				// top-level element.
				int nullIndex = this._pathUp.FindIndex(e => elementsToChangeParent.TryGetValue(e, out tempParentId) ? tempParentId == null : e.Parent == null);

				// With no top-level element in the climb, each step moves the rows up one level.
				// When only the last step is top-level, the element becomes top-level and its
				// parent references are cleared instead.
				if (nullIndex < 0)
				{
					foreach (DocumentElementType e in this._pathUp)
					{
						MigrationParentUp(db, generatedTableNames[this.Element], generatedTableNames[e]);
					}
				}
				else if (nullIndex == this._pathUp.Count - 1)
				{
					MigrationParentClear(db, generatedTableNames[this.Element]);
				}
				else
				{
					throw new Exception("Impossible situation (move up after null). Migration of elements parents has broken.");
				}

				// Descends top-most first, so each new level is created under the one placed
				// before it.
				foreach (DocumentElementType newP in this._pathDown)
				{
					MigrationParentDown(this.Element, newP);
				}

				if (recalculateSortOrder)
				{
					this.Element.SetCorrectSortOrder();
				}
			}

			public static MigrationPath SelectNextToApply(IEnumerable<MigrationPath> allPossiblePaths)
			{
				// Puts non-cyclic moves first, then the move with the fewest steps up, then the
				// fewest steps down.
				return allPossiblePaths.OrderBy(p => p._isCyclic ? 1 : 0).ThenBy(p => p._pathUp.Count).ThenBy(p => p._pathDown.Count).First();
			}

			public override string ToString()
			{
				// Produces, for example, "C" [FROM "B" TO "D"] : 1 up, 1 down, with (cyclic)
				// appended for cyclic moves.
				return string.Format(
					CultureInfo.InvariantCulture,
					"\"{0}\" [FROM \"{1}\" TO \"{2}\"] : {3} up, {4} down{5}",
					this.Element.Name,
					this._oldParent != null ? this._oldParent.Name : "<NULL>",
					this._newParent != null ? this._newParent.Name : "<NULL>",
					this._pathUp.Count,
					this._pathDown.Count,
					this._isCyclic ? " (cyclic)" : string.Empty);
			}
		}

		public class SelfParentException : Exception
		{
			public SelfParentException()
				: base()
			{
			}

			public SelfParentException(string message)
				: base(message)
			{
			}

			public SelfParentException(string message, Exception ex)
				: base(message, ex)
			{
			}

			public SelfParentException(IList<DocumentElementType> elements)
				: base(ComposeMessage(elements))
			{
			}

			private static string ComposeMessage(IList<DocumentElementType> elements)
			{
				// Joins the element names with " > " and ends the message with a period.
				StringBuilder builder = new StringBuilder("Parent's chain of Document Elements is recursive: ");

				for (int i = 0; i < elements.Count; i++)
				{
					builder.Append(elements[i].Name);
					if (i < elements.Count - 1)
					{
						builder.Append(" > ");
					}
				}

				builder.Append('.');

				return builder.ToString();
			}
		}

		public class HasChildrenException : Exception
		{
			/// <summary>
			/// The default message states which precondition of MigrationConvertToProperties
			/// failed; NoParentException does the same for a missing parent.
			/// </summary>
			public HasChildrenException()
				: base("This element can't be converted to properties because it has child elements.")
			{
			}

			public HasChildrenException(string message)
				: base(message)
			{
			}

			public HasChildrenException(string message, Exception ex)
				: base(message, ex)
			{
			}
		}

		public class NoParentException : Exception
		{
			public NoParentException()
				: base("This element can't be converted to properties because it hasn't parent element.")
			{
			}

			public NoParentException(string message)
				: base(message)
			{
			}

			public NoParentException(string message, Exception ex)
				: base(message, ex)
			{
			}
		}
	}
}

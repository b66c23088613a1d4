using System.Globalization;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		public void AddItem(XmlDocument inDom, XmlDocument outDom)
		{
			AddItem(inDom, new AddItemInternal.AddItemImplementationAdditionalInfo(), outDom);
		}

		public void AddItem(XmlDocument inDom, AddItemInternal.AddItemImplementationAdditionalInfo instructions, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlElement request = inDom.GetNotNullRequestItem(_errorLookup);
				string id = Add(request, instructions ?? new AddItemInternal.AddItemImplementationAdditionalInfo());
				WriteAnswer(_cacheItemType.GetItemType(request), request, new[] { id }, outDom);
			});
		}

		/// <summary>The create action: the item when one with its id exists, else the item added.</summary>
		public void CreateItem(XmlDocument inDom, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlElement request = inDom.GetNotNullRequestItem(_errorLookup);
				ItemTypeInfo itemType = _cacheItemType.GetItemType(request);
				string id = request.HasAttribute("id") && FindRows(itemType, request).Count > 0
					? request.GetAttribute("id")
					: Add(request, new AddItemInternal.AddItemImplementationAdditionalInfo());
				WriteAnswer(itemType, request, new[] { id }, outDom);
			});
		}

		/// <summary>
		/// The copyAsNew action: the item the request names, read with its relationships, added anew
		/// (as the user adds an item) with its properties but for the system ones the add sets, and its
		/// relationships each with its own id. Answers the new item.
		/// </summary>
		internal void CopyAsNew(XmlDocument inDom, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlElement request = inDom.GetNotNullRequestItem(_errorLookup);
				ItemTypeInfo itemType = _cacheItemType.GetItemType(request);
				var get = BaseXml.CreateNewXMLDocument("<Item action='get'><Relationships/></Item>");
				get.DocumentElement.SetAttribute("type", itemType.Name);
				get.DocumentElement.SetAttribute("id", request.GetAttribute("id"));
				foreach (RelationshipTypeInfo relationshipType in _cacheRelationshipType.GetRelTypesList(itemType.Id, false))
				{
					if (_cacheItemType.TryGetItemType(CriteriaType.Id, relationshipType.RelationshipId) is ItemTypeInfo relationshipItemType)
					{
						var relationship = (XmlElement)get.DocumentElement.FirstChild.AppendChild(get.CreateElement("Item"));
						relationship.SetAttribute("type", relationshipItemType.Name);
						relationship.SetAttribute("related_expand", "0");
					}
				}

				var copy = (XmlElement)_getItem.GetItemWithPropertyConditions(get).GetResultNodeFromResponse().SelectSingleNode("Item");
				AsNew(copy);
				WriteAnswer(itemType, request, new[] { Add(copy, new AddItemInternal.AddItemImplementationAdditionalInfo()) }, outDom);
			});
		}

		/// <summary>An item read made its add: its type and properties, but no id, system properties, keyed name or source; its relationships added with it.</summary>
		private static void AsNew(XmlElement item)
		{
			foreach (XmlAttribute attribute in item.Attributes.Cast<XmlAttribute>().Where(a => a.Name != "type").ToList())
			{
				item.Attributes.Remove(attribute);
			}

			item.SetAttribute("action", "add");
			foreach (XmlElement property in item.ChildNodes.OfType<XmlElement>().Where(e => SystemProperties.Contains(e.LocalName) || e.LocalName is "keyed_name" or "source_id").ToList())
			{
				item.RemoveChild(property);
			}

			foreach (XmlElement relationship in item.SelectNodes("Relationships/Item"))
			{
				AsNew(relationship);
			}
		}

		/// <summary>
		/// Adds the item (given an id when it has none, which its events read as its id property) once the user may add it: onBeforeAdd, the
		/// row and its relationships (or the onAdd method in their place), onAfterAdd. Answers its id.
		/// </summary>
		private string Add(XmlElement request, AddItemInternal.AddItemImplementationAdditionalInfo instructions)
		{
			XmlDocument itemDom = ItemDom(request);
			XmlElement item = itemDom.DocumentElement;
			ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
			string id = item.GetAttribute("id");
			if (id.Length == 0)
			{
				id = instructions.GenerateMissingId ? _guid.NewId() : item.GetNotEmptyId(_errorLookup);
				item.SetAttribute("id", id);
			}

			item.SetItemProperty("id", id);

			_permissions.CheckPermissions(itemType, null, PermissionType.Add, itemType.IsRelationshipAndUseSrcAccess
				? new PermissionsInfo2AddRelationship { SourceId = item.GetItemProperty("source_id"), SourceTypeId = itemType.SourceIdIfRelationship }
				: null);

			bool events = instructions.RunNonRequiredServerEvents;
			if (instructions.RunCustomOnBeforeAddEventHandler != null)
			{
				instructions.RunCustomOnBeforeAddEventHandler(itemType, itemDom);
			}
			else if (events)
			{
				RaiseEvent(itemType, itemDom, "onBeforeAdd", EventSpecificData.None, null);
			}

			if (itemType.Name == "User" && item.SelectSingleNode("Relationships/Item[@type='Alias']") == null)
			{
				// A user signs in with its alias identities: one added without any gets one of its login name.
				XmlElement alias = BaseXml.CreateNewXMLDocument("<Item type='Alias' action='add'><related_id><Item type='Identity' action='add'><is_alias>1</is_alias></Item></related_id></Item>").DocumentElement;
				((XmlElement)alias.SelectSingleNode("related_id/Item")).SetItemProperty("name", item.GetItemProperty("login_name"));
				alias.AddRelationship(item);
			}

			var onAdd = new AddEventArgs(outDom =>
			{
				Insert(itemType, item, id, instructions);
				WriteAnswer(itemType, item, new[] { id }, outDom);
			});
			if (!(events && RaiseEvent(itemType, itemDom, "onAdd", EventSpecificData.OnAdd, onAdd)))
			{
				Insert(itemType, item, id, instructions);
			}

			if (instructions.RunCustomOnAfterAddEventHandler != null)
			{
				instructions.RunCustomOnAfterAddEventHandler(itemType, id);
			}
			else if (events)
			{
				RaiseEvent(itemType, itemDom, "onAfterAdd", EventSpecificData.OnAfterAdd, new AfterAddEventArgs(id));
			}

			return id;
		}

		/// <summary>
		/// Inserts the item's row: the values it sends, the system properties the server keeps, its
		/// permission (the item type's default, else its start state's), the next values of its
		/// sequences and the defaults of the properties it leaves out; then its keyed name, the start
		/// state of its lifecycle, its relationships and its item type's default workflow.
		/// </summary>
		private void Insert(ItemTypeInfo itemType, XmlElement item, string id, AddItemInternal.AddItemImplementationAdditionalInfo instructions)
		{
			LifeCycleMapInfo lcMap = _actionProcessor.Process(new GetDefaultLcMap(itemType, item.GetItemProperty("classification")));
			var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			DateTime now = DateTime.UtcNow;
			string user = _logonUserInfo.ArasUserId;
			foreach (PropertyInfo property in StoredProperties(itemType))
			{
				XmlElement element = PropertyElement(item, property.Name);
				object value = element == null ? null : ReadValue(property, element);
				switch (property.Name.ToLowerInvariant())
				{
					case "id": value = id; break;
					case "config_id": value ??= id; break;
					case "keyed_name": value ??= id; break;
					case "created_on": case "modified_on": value = now; break;
					case "created_by_id": case "modified_by_id": value = user; break;
					case "locked_by_id": value = value == null ? null : user; break;
					case "is_current": value = "1"; break;
					case "generation": value = 1; break;
					case "is_released": value = "0"; break;
					case "itemtype": value = itemType.Id; break;
					case "new_version":
						value = _versioningDisciplineFactory.Create(itemType.IsVersionable, itemType.VersioningDisciplineType)
							.GetNewVersionValueForNewItem(item, _getItem).ToString(CultureInfo.InvariantCulture);
						break;
					case "major_rev": value ??= string.IsNullOrEmpty(itemType.Revisions) ? null : _revisions.GetFirstRevision(itemType); break;
					case "permission_id":
						value ??= itemType.IsRelationshipAndUseSrcAccess && string.IsNullOrEmpty(itemType.DefaultPermissionId)
							? SourcePermission(itemType, item)
							: _permissions.CalculatePermissionIdForAddItem(itemType, lcMap);
						break;
					default:
						if (element == null)
						{
							value = property.DataType == InnovatorDataType.Sequence ? NextSequenceValue(property.DataSource) : ToDbValue(property, property.DefaultValue);
						}

						break;
				}

				if (instructions.OverrideValueForSpecialProperties != null)
				{
					var given = instructions.OverrideValueForSpecialProperties(element?.GetAttribute("is_null") == "1" ? null : element?.SelectSingleNode("Item") != null ? value as string : element?.InnerText,
						new AddGetDbCommandParameterArgs { PropDescr = property, ItemType = itemType, ItemId = id, DefaultLcMap = lcMap, Item = item });
					if (given != null && !given.HasValue)
					{
						continue;
					}

					value = given == null ? value : ToDbValue(property, given.Value);
				}

				if (value == null && property.IsRequired)
				{
					throw new InnovatorServerException(_errorLookup.Lookup("RequiredPropertyMissing", property.Name, itemType.Name));
				}

				values[property.Name] = value;
			}

			ReadTranslations(itemType, item, values);
			bool newTable = TakesNewTable(itemType, values);
			IActionState changeState = _changeTracker.Value.BeforeAction("add", ChangeType.Add, itemType, new[] { id });
			InsertRow(itemType, values, parameters => instructions.OnBeforeInsertHandler?.Invoke(parameters, itemType, id));
			if (newTable)
			{
				CreateTable(id, (string)values["instance_data"]);
			}
			else if (itemType.Name == "Property")
			{
				AddColumn(values);
			}

			_changeTracker.Value.AfterAction("add", ChangeType.Add, itemType, new[] { id }, null, changeState);
			if (itemType.IsVersionable)
			{
				instructions.HandleVersionableItemAfterDbInsert?.Invoke(itemType, item);
			}

			if (instructions.IsRebuildKeyedNameRequired?.Invoke(itemType, item) ?? _keyedName.IsRebuildKeyedNameRequired(itemType))
			{
				_keyedName.UpdateKeyedNames(itemType, new[] { id });
			}

			if (!instructions.IgnoreSetStartLcState && lcMap != null)
			{
				_actionProcessor.Process(new SetLifeCycleMapStartState(itemType, id, null, false, null, lcMap));
			}

			ApplyRelationships(item, id, instructions);
			_actionProcessor.Process(new InstantiateWorkflowIfRequired(itemType, id));
			_cache.ClearCachedItem(itemType.Name, new[] { id });
			if (itemType.IsRelationship && itemType.SourceIdIfRelationship == _cacheItemType.GetItemTypeId("ItemType"))
			{
				// What is kept of the item type (its properties, lifecycles, relationship types, ...) is read anew.
				_cache.ClearCachedItem("ItemType", new[] { item.GetItemProperty("source_id") });
			}

			if (newTable)
			{
				RegenerateSecuredFunction(id);
			}
			else if (itemType.Name == "RelationshipType")
			{
				AddRelationshipProperties(values);
			}
			else if (itemType.Name == "Morphae")
			{
				CreatePolymorphicView((string)values["source_id"]);
			}
		}

		/// <summary>The next value of the Sequence item with that id.</summary>
		private string NextSequenceValue(string sequenceId)
		{
			var outDom = BaseXml.CreateNewXMLDocument();
			var request = BaseXml.CreateNewXMLDocument("<Item type='Sequence'/>");
			request.DocumentElement.SetAttribute("id", sequenceId);
			_sequence.GetNextSequence(request, outDom);
			if (Soap.HasAnyFault(outDom))
			{
				throw new InnovatorServerException(outDom);
			}

			return Soap.GetResultNodeFromResponse(outDom).InnerText;
		}

		/// <summary>The permission of the relationship's source item, which a relationship that uses its source's access carries.</summary>
		private string SourcePermission(ItemTypeInfo itemType, XmlElement item)
		{
			ItemTypeInfo source = _cacheItemType.GetItemType(CriteriaType.Id, itemType.SourceIdIfRelationship);
			using var rs = Db.ExecuteSelectCommand("SELECT [PERMISSION_ID] FROM " + Db.GetTableName(source) + " WHERE [ID]=@id",
				new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, item.GetItemProperty("source_id") } });
			return rs.Eof ? null : rs.GetValue<string>("PERMISSION_ID");
		}

		/// <summary>The onAdd event's data: the add the method replaces, and that add's answer.</summary>
		private sealed class AddEventArgs : OnAddEventArgs
		{
			private readonly Action<XmlDocument> _add;

			public AddEventArgs(Action<XmlDocument> add)
			{
				_add = add;
			}

			public override XmlDocument OutDom { get; } = BaseXml.CreateNewXMLDocument();

			public override void BaseAddItem(bool addMode) => _add(OutDom);
		}

		private sealed class AfterAddEventArgs : OnAfterAddEventArgs
		{
			public AfterAddEventArgs(string id)
			{
				Id = id;
			}

			public override string Id { get; }

			public override IList<string> IdList => null;
		}
	}
}

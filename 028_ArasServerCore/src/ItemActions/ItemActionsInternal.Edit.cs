using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		public void EditItem(XmlDocument inDom, EditItemInstructions instructions, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlElement request = inDom.GetNotNullRequestItem(_errorLookup);
				WriteAnswer(_cacheItemType.GetItemType(request), request, Edit(request, instructions.UpdateInstructions ?? new UpdateItemInstructions()), outDom);
			});
		}

		public void UpdateItem(XmlDocument inDom, XmlDocument outDom)
		{
			EditItem(inDom, new EditItemInstructions(new UpdateItemInstructions()), outDom);
		}

		/// <summary>
		/// Edits, updates or merges the items the request names (by id, idlist or where): none found
		/// is the "no items" fault, or for merge the item added. Each must not be locked by another
		/// user, must be current (unless the instructions allow older generations) and the user must
		/// be permitted to update it. A versionable item whose version is no longer new (new_version
		/// 0) is versioned first and its new generation updated. Then onBeforeUpdate, the rows and
		/// their relationships (or the onUpdate method in their place), onAfterUpdate; an edit
		/// unlocks the items. Answers the ids updated.
		/// </summary>
		private List<string> Edit(XmlElement request, UpdateItemInstructions instructions)
		{
			XmlDocument itemDom = ItemDom(request);
			XmlElement item = itemDom.DocumentElement;
			ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
			string action = item.GetAttribute("action");
			var rows = FindRows(itemType, item);
			if (rows.Count == 0)
			{
				if (string.Equals(action, "merge", StringComparison.OrdinalIgnoreCase))
				{
					return new List<string> { Add(item, new AddItemInternal.AddItemImplementationAdditionalInfo()) };
				}

				throw NotFound(itemType, item);
			}

			string[] ids = rows.Select(r => Text(r, "id")).ToArray();
			foreach (var row in rows)
			{
				CheckNotLockedByAnother(itemType, row);
				if (!instructions.AllowUpdatePreviousGenerations && Text(row, "is_current") == "0")
				{
					throw new InnovatorServerException(_errorLookup.Lookup("UpdateItem_PreviousGeneration", itemType.Name, Text(row, "id")));
				}
			}

			_permissions.CheckPermissions(itemType, ids, PermissionType.Update);
			if (instructions.RunCustomOnBeforeUpdateEventHandler != null)
			{
				foreach (string id in ids)
				{
					instructions.RunCustomOnBeforeUpdateEventHandler(itemType, itemDom, id, ids);
				}
			}
			else
			{
				RaiseEvent(itemType, itemDom, "onBeforeUpdate", EventSpecificData.OnBeforeUpdate, null);
			}

			var versioned = rows.Select(row => itemType.IsVersionable && instructions.AllowDoVersion && Text(row, "new_version") == "0"
				? NewGeneration(itemType, row)
				: row).ToList();
			bool unlock = string.Equals(action, "edit", StringComparison.OrdinalIgnoreCase);
			var onUpdate = new UpdateEventArgs((outDom, doThrowException) =>
			{
				try
				{
					versioned.ForEach(row => Update(itemType, item, row, instructions, unlock));
					WriteAnswer(itemType, item, versioned.Select(r => Text(r, "id")).ToList(), outDom);
				}
				catch (InnovatorServerException e) when (!doThrowException)
				{
					e.ToSoapFault(outDom);
				}
			});
			if (!RaiseEvent(itemType, itemDom, "onUpdate", EventSpecificData.OnUpdate, onUpdate))
			{
				versioned.ForEach(row => Update(itemType, item, row, instructions, unlock));
			}

			var updated = versioned.Select(r => Text(r, "id")).ToList();
			if (instructions.RunCustomOnAfterUpdateEventHandler != null)
			{
				instructions.RunCustomOnAfterUpdateEventHandler(itemType, updated.ToArray());
			}
			else
			{
				RaiseEvent(itemType, itemDom, "onAfterUpdate", EventSpecificData.OnAfterUpdate, new AfterUpdateEventArgs(updated[0], updated.Count > 1 ? updated : null));
			}

			return updated;
		}

		/// <summary>
		/// Writes the values the item sends into the stored row (a system property only where the
		/// instructions let it), modified by and on, and for an edit no lock; then the keyed name and
		/// the relationships.
		/// </summary>
		private void Update(ItemTypeInfo itemType, XmlElement item, IDictionary<string, object> row, UpdateItemInstructions instructions, bool unlock)
		{
			string id = Text(row, "id");
			var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (PropertyInfo property in StoredProperties(itemType))
			{
				XmlElement element = PropertyElement(item, property.Name);
				bool isNull = element?.GetAttribute("is_null") == "1";
				if (element != null && (!SystemProperties.Contains(property.Name) || instructions.IsPropertyValueCanBeUpdated?.Invoke(property.Name) == true))
				{
					values[property.Name] = ReadValue(property, element);
				}

				var given = instructions.OverrideValueForSpecialProperties?.Invoke(isNull ? null : element?.InnerText, isNull, new UpdateGetDbCommandParameterArgs
				{
					PropDescr = property,
					ItemType = itemType,
					Item = item,
					NewPermissionId = item.GetItemProperty("permission_id"),
					UpdatableRelationshipInfo = new UpdatableRelationshipInfo { related_id = Text(row, "related_id") },
				});
				if (given != null && !given.HasValue)
				{
					values.Remove(property.Name);
				}
				else if (given != null)
				{
					values[property.Name] = ToDbValue(property, given.Value);
				}
			}

			ReadTranslations(itemType, item, values);
			values.TryAdd("modified_on", DateTime.UtcNow);
			values.TryAdd("modified_by_id", _logonUserInfo.ArasUserId);
			if (unlock)
			{
				values["locked_by_id"] = null;
			}

			IActionState changeState = _changeTracker.Value.BeforeAction("update", ChangeType.Update, itemType, new[] { id });
			UpdateRows(itemType, new[] { id }, values);
			_changeTracker.Value.AfterAction("update", ChangeType.Update, itemType, new[] { id }, null, changeState);
			if (_keyedName.IsRebuildKeyedNameRequired(itemType))
			{
				_keyedName.UpdateKeyedNames(itemType, new[] { id });
			}

			ApplyRelationships(item, id, null);
		}

		/// <summary>The onUpdate event's data: the update the method replaces.</summary>
		private sealed class UpdateEventArgs : OnUpdateEventArgs
		{
			private readonly Action<XmlDocument, bool> _update;

			public UpdateEventArgs(Action<XmlDocument, bool> update)
			{
				_update = update;
			}

			public override void BaseUpdateItem(XmlDocument outDom, bool doThrowException) => _update(outDom, doThrowException);
		}

		private sealed class AfterUpdateEventArgs : OnAfterUpdateEventArgs
		{
			public AfterUpdateEventArgs(string id, IList<string> newItemsIds)
			{
				Id = id;
				NewItemsIds = newItemsIds;
			}

			public override string Id { get; }

			public override IList<string> NewItemsIds { get; }
		}
	}
}

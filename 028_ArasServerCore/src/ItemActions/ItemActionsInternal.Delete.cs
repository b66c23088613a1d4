/*
 * Deletes and purges items for the item action layer. Both public DeleteItem forms end in
 * PurgeItem, which runs Delete inside Answer and writes the result into outDom. The string form
 * builds a delete request from a type name and an id list, and turns any fault in outDom into an
 * exception. Delete finds the rows, widens a delete of a versionable item to all its generations,
 * checks locks and permissions, raises events, and calls DeleteRows. DeleteRows first removes
 * relationships through recursive purges, then the rows themselves, and clears their cache
 * entries.
 */
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		public void DeleteItem(XmlDocument inDom, XmlDocument outDom)
		{
			PurgeItem(inDom, outDom, new DeleteItemInstructions());
		}

		public void DeleteItem(string itemTypeName, string[] idList)
		{
			var request = BaseXml.CreateNewXMLDocument("<Item action='delete'/>");
			request.DocumentElement.SetAttribute("type", itemTypeName);
			// The ids are joined with commas into idlist, so an empty array gives an empty
			// attribute.
			request.DocumentElement.SetAttribute("idlist", string.Join(",", idList));
			var outDom = BaseXml.CreateNewXMLDocument();
			DeleteItem(request, outDom);
			// Any fault in the response is raised as an exception carrying the whole outDom.
			if (Soap.HasAnyFault(outDom))
			{
				throw new InnovatorServerException(outDom);
			}
		}

		public void PurgeItem(XmlDocument inDom, XmlDocument outDom, DeleteItemInstructions instructions)
		{
			Answer(outDom, () =>
			{
				Delete(inDom.GetNotNullRequestItem(_errorLookup), instructions);
				outDom.MakeBordersImplementation();
			});
		}

		/// <summary>
		/// Deletes the items the request names, a delete every generation of each, a purge the
		/// generations named (the family's last one then becomes current). An id or idlist that finds
		/// nothing is the "no items" fault; a where clause may find nothing. Each item must not be
		/// locked by another user and the user must be permitted to delete it. Then onBeforeDelete,
		/// the items' relationships and rows (or the onDelete method in their place), onAfterDelete.
		/// </summary>
		private void Delete(XmlElement request, DeleteItemInstructions instructions)
		{
			XmlDocument itemDom = ItemDom(request);
			XmlElement item = itemDom.DocumentElement;
			ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
			var rows = FindRows(itemType, item);
			if (rows.Count == 0)
			{
				if (item.HasAttribute("id") || item.HasAttribute("idlist"))
				{
					throw NotFound(itemType, item);
				}

				return;
			}

			// Each row's family is its config_id, or its own id when config_id is missing. For
			// example, generations 1 and 2 of one item give a single config id.
			var configIds = rows.Select(r => Text(r, "config_id") ?? Text(r, "id")).Distinct().ToList();
			if (instructions.IsActionDelete && itemType.IsVersionable)
			{
				// A delete of a versionable item rereads the rows by config id, so every
				// generation is removed, not only the one named. A purge keeps the rows found.
				rows = ReadRows(itemType, new ItemCriteria(_errorLookup, "[CONFIG_ID]", configIds));
			}

			// These ids stay fixed from here on and are used for the lock and permission checks,
			// the events and the delete.
			string[] ids = rows.Select(r => Text(r, "id")).ToArray();
			// Locks are checked on every row before permissions. Any failure here stops the delete
			// before any event runs.
			rows.ForEach(row => CheckNotLockedByAnother(itemType, row));
			_permissions.CheckPermissions(itemType, ids, PermissionType.Delete);
			if (instructions.RunCustomOnBeforeDeleteEventHandler != null)
			{
				instructions.RunCustomOnBeforeDeleteEventHandler(itemType, ids);
			}
			else if (instructions.RunOnBeforeDeleteServerEvent)
			{
				RaiseEvent(itemType, itemDom, "onBeforeDelete", EventSpecificData.OnBeforeDelete, null);
			}

			// This wraps the built-in delete so an onDelete method can call it through
			// BaseDeleteItem. When doThrowException is false, an InnovatorServerException is
			// written as a fault into the given outDom instead of propagating.
			var onDelete = new DeleteEventArgs((outDom, doThrowException) =>
			{
				try
				{
					DeleteRows(itemType, ids);
					outDom.MakeBordersImplementation();
				}
				catch (InnovatorServerException e) when (!doThrowException)
				{
					e.ToSoapFault(outDom);
				}
			});
			// Rows are deleted here unless RunOnBeforeDeleteServerEvent is set and RaiseEvent
			// reports that an onDelete method ran. With that flag off, onDelete is never raised at
			// all.
			if (!(instructions.RunOnBeforeDeleteServerEvent && RaiseEvent(itemType, itemDom, "onDelete", EventSpecificData.OnDelete, onDelete)))
			{
				DeleteRows(itemType, ids);
			}

			if (!instructions.IsActionDelete && itemType.IsVersionable)
			{
				// After a purge, each family's remaining generations are checked so that the last
				// one is marked current.
				EnsureCurrentFlagIsSetOnLastItemGeneration(itemType, new ItemCriteria(_errorLookup, "[CONFIG_ID]", configIds));
			}

			if (instructions.RunCustomOnAfterDeleteEventHandler != null)
			{
				instructions.RunCustomOnAfterDeleteEventHandler(itemType, ids);
			}
			else if (instructions.RunOnAfterDeleteServerEvent)
			{
				RaiseEvent(itemType, itemDom, "onAfterDelete", EventSpecificData.OnAfterDelete, null);
			}

			// For Morphae rows, each distinct source_id has its ItemType cache entry cleared and
			// CreatePolymorphicView run for it.
			if (itemType.Name == "Morphae")
			{
				foreach (string polymorphicId in rows.Select(r => Text(r, "source_id")).Distinct())
				{
					_cache.ClearCachedItem("ItemType", new[] { polymorphicId });
					CreatePolymorphicView(polymorphicId);
				}
			}
		}

		/// <summary>Deletes the items' relationships (each by its own delete), then their rows.</summary>
		private void DeleteRows(ItemTypeInfo itemType, string[] ids)
		{
			// Relationships go first, each through a recursive purge (IsActionDelete false), so
			// their own relationships are removed the same way. A relationship type whose item
			// type is not found is skipped.
			foreach (RelationshipTypeInfo relationshipType in _cacheRelationshipType.GetRelTypesList(itemType.Id, false))
			{
				ItemTypeInfo relationshipItemType = _cacheItemType.TryGetItemType(CriteriaType.Id, relationshipType.RelationshipId);
				var relationshipIds = relationshipItemType == null ? new List<string>()
					: ReadRows(relationshipItemType, new ItemCriteria(_errorLookup, "[SOURCE_ID]", ids)).Select(r => Text(r, "id")).ToList();
				if (relationshipIds.Count > 0)
				{
					var relationships = BaseXml.CreateNewXMLDocument("<Item action='purge'/>").DocumentElement;
					relationships.SetAttribute("type", relationshipItemType.Name);
					relationships.SetAttribute("idlist", string.Join(",", relationshipIds));
					Delete(relationships, new DeleteItemInstructions { IsActionDelete = false });
				}
			}

			var criteria = new ItemCriteria(_errorLookup, "[ID]", ids);
			IActionState changeState = _changeTracker.Value.BeforeAction("delete", ChangeType.Delete, itemType, ids);
			// The change tracker is called before and after a single DELETE of all the ids.
			// ItemCriteria supplies both the WHERE clause and its parameters.
			Db.ExecuteSQL("DELETE FROM " + Db.GetTableName(itemType) + " WHERE " + criteria.SqlClause, new InnovatorDBCommandParameterCollection(criteria));
			_changeTracker.Value.AfterAction("delete", ChangeType.Delete, itemType, ids, null, changeState);
			// Cache entries are cleared only after the rows are gone.
			_cache.ClearCachedItem(itemType.Name, ids);
		}

		/// <summary>The onDelete event's data: the delete the method replaces.</summary>
		private sealed class DeleteEventArgs : OnDeleteEventArgs
		{
			/// <summary>
			/// This is the built-in delete from Delete, with the item type and ids already bound.
			/// </summary>
			private readonly Action<XmlDocument, bool> _delete;

			public DeleteEventArgs(Action<XmlDocument, bool> delete)
			{
				_delete = delete;
			}

			public override void BaseDeleteItem(XmlDocument outDom, bool doThrowException) => _delete(outDom, doThrowException);
		}
	}
}

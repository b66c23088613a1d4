using System.Globalization;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		/// <summary>
		/// The version action: each current item the request names, of a versionable item type, not
		/// locked by another user and which the user may update, gets a new generation. onBeforeVersion,
		/// the generations, onAfterVersion with each new id. Answers the new generations.
		/// </summary>
		internal void VersionItem(XmlDocument inDom, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlDocument itemDom = ItemDom(inDom.GetNotNullRequestItem(_errorLookup));
				XmlElement item = itemDom.DocumentElement;
				ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
				if (!itemType.IsVersionable)
				{
					throw new InnovatorServerException(_errorLookup.Lookup("VersionItem_NotVersionable", itemType.Name));
				}

				var rows = FindRows(itemType, item);
				if (rows.Count == 0)
				{
					throw NotFound(itemType, item);
				}

				foreach (var row in rows)
				{
					CheckNotLockedByAnother(itemType, row);
					if (Text(row, "is_current") == "0")
					{
						throw new InnovatorServerException(_errorLookup.Lookup("UpdateItem_PreviousGeneration", itemType.Name, Text(row, "id")));
					}
				}

				_permissions.CheckPermissions(itemType, rows.Select(r => Text(r, "id")).ToArray(), PermissionType.Update);
				RaiseEvent(itemType, itemDom, "onBeforeVersion", EventSpecificData.None, null);
				var newIds = rows.Select(row => Text(NewGeneration(itemType, row), "id")).ToList();
				foreach (string newId in newIds)
				{
					RaiseEvent(itemType, itemDom, "onAfterVersion", EventSpecificData.OnAfterVersion, new VersionEventArgs(newId));
				}

				WriteAnswer(itemType, item, newIds, outDom);
			});
		}

		/// <summary>
		/// Copies the item's row into its next generation: a new id, the generation after, current,
		/// a new version, the next revision of the item type's sequence, not released, created and
		/// modified now by the user, holding the item's lock. The item is no longer current nor
		/// locked; its relationships are copied to the new generation. Answers the new row.
		/// </summary>
		private Dictionary<string, object> NewGeneration(ItemTypeInfo itemType, IDictionary<string, object> row)
		{
			string id = Text(row, "id");
			var values = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase)
			{
				["id"] = _guid.NewId(),
				["generation"] = Convert.ToInt32(row["generation"] ?? 1, CultureInfo.InvariantCulture) + 1,
				["is_current"] = "1",
				["new_version"] = "1",
				["is_released"] = "0",
				["release_date"] = null,
				["effective_date"] = null,
				["superseded_date"] = null,
				["created_on"] = DateTime.UtcNow,
				["modified_on"] = DateTime.UtcNow,
				["created_by_id"] = _logonUserInfo.ArasUserId,
				["modified_by_id"] = _logonUserInfo.ArasUserId,
			};
			values["config_id"] ??= id;
			if (!string.IsNullOrEmpty(itemType.Revisions) && Text(row, "major_rev") is string revision)
			{
				values["major_rev"] = _revisions.GetNextRevision(itemType, revision);
			}

			InsertRow(itemType, values);
			UpdateRows(itemType, new[] { id }, new Dictionary<string, object> { ["is_current"] = "0", ["locked_by_id"] = null });
			foreach (RelationshipTypeInfo relationshipType in _cacheRelationshipType.GetRelTypesList(itemType.Id, false))
			{
				if (_cacheItemType.TryGetItemType(CriteriaType.Id, relationshipType.RelationshipId) is ItemTypeInfo relationshipItemType)
				{
					foreach (var relationship in ReadRows(relationshipItemType, new ItemCriteria(_errorLookup, "[SOURCE_ID]", id)))
					{
						string relationshipId = _guid.NewId();
						relationship["id"] = relationshipId;
						relationship["config_id"] = relationshipId;
						relationship["source_id"] = values["id"];
						InsertRow(relationshipItemType, relationship);
					}
				}
			}

			return values;
		}

		/// <summary>
		/// For each version family (config_id) of the items the criteria select, sets is_current on
		/// its last generation and clears it on the others.
		/// </summary>
		public void EnsureCurrentFlagIsSetOnLastItemGeneration(ItemTypeInfo itemType, ItemCriteria criteria)
		{
			foreach (string configId in ReadRows(itemType, criteria).Select(r => Text(r, "config_id")).Where(c => c != null).Distinct().ToList())
			{
				var family = ReadRows(itemType, new ItemCriteria(_errorLookup, "[CONFIG_ID]", configId))
					.OrderBy(r => Convert.ToInt32(r["generation"] ?? 0, CultureInfo.InvariantCulture)).Select(r => Text(r, "id")).ToList();
				UpdateRows(itemType, family, new Dictionary<string, object> { ["is_current"] = "0" });
				UpdateRows(itemType, new[] { family[^1] }, new Dictionary<string, object> { ["is_current"] = "1" });
			}
		}

		/// <summary>Points the properties of each source row at the current generation of the item it references.</summary>
		public void FloatItems(ItemTypeInfo relatedItemType, ItemTypeInfo srcItemType, string[] propertyNames, IList<string> relatedIds, IList<string> srcIds)
		{
			for (int i = 0; i < srcIds.Count; i++)
			{
				var related = ReadRows(relatedItemType, new ItemCriteria(_errorLookup, "[ID]", relatedIds[i])).FirstOrDefault();
				var current = related == null ? null : ReadRows(relatedItemType, new ItemCriteria(_errorLookup, "[CONFIG_ID]", Text(related, "config_id")))
					.FirstOrDefault(r => Text(r, "is_current") == "1");
				if (current != null)
				{
					UpdateRows(srcItemType, new[] { srcIds[i] }, propertyNames.ToDictionary(name => name, name => (object)Text(current, "id")));
				}
			}
		}

		private sealed class VersionEventArgs : AfterVersionEventArgs
		{
			public VersionEventArgs(string newItemId)
			{
				NewItemId = newItemId;
			}

			public override string NewItemId { get; }
		}
	}
}

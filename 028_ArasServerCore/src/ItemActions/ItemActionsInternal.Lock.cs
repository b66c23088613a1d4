using System.Xml;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		/// <summary>
		/// The lock and unlock actions on the items the request names. An item that holds a lock is
		/// not locked again; only its holder or an administrator unlocks it; the user must be
		/// permitted to update it. onBeforeLock, the lock (or the onLock method in its place),
		/// onAfterLock, and the same for unlock. Answers the items.
		/// </summary>
		internal void LockItem(XmlDocument inDom, XmlDocument outDom, bool lockItem)
		{
			Answer(outDom, () =>
			{
				XmlDocument itemDom = ItemDom(inDom.GetNotNullRequestItem(_errorLookup));
				XmlElement item = itemDom.DocumentElement;
				ItemTypeInfo itemType = _cacheItemType.GetItemType(item);
				var rows = FindRows(itemType, item);
				if (rows.Count == 0)
				{
					throw NotFound(itemType, item);
				}

				foreach (var row in rows)
				{
					if (lockItem && !string.IsNullOrEmpty(Text(row, "locked_by_id")))
					{
						throw new ItemIsAlreadyLockedException(_errorLookup.Lookup("ItemIsAlreadyLocked", itemType.Name, Text(row, "id")));
					}

					if (!lockItem && !_permissions.CurrentSecurityPermissions.UserHasRootOrAdminIdentity())
					{
						CheckNotLockedByAnother(itemType, row);
					}
				}

				var ids = rows.Select(r => Text(r, "id")).ToList();
				_permissions.CheckPermissions(itemType, ids.ToArray(), PermissionType.Update);
				string name = lockItem ? "Lock" : "Unlock";
				RaiseEvent(itemType, itemDom, "onBefore" + name, EventSpecificData.None, null);
				if (!RaiseEvent(itemType, itemDom, "on" + name, lockItem ? EventSpecificData.OnLock : EventSpecificData.OnUnlock, null))
				{
					UpdateRows(itemType, ids, new Dictionary<string, object> { ["locked_by_id"] = lockItem ? _logonUserInfo.ArasUserId : null });
				}

				RaiseEvent(itemType, itemDom, "onAfter" + name, EventSpecificData.None, null);
				WriteAnswer(itemType, item, ids, outDom);
			});
		}

		/// <summary>The skip action: the item stays as it is, the Items nested in its properties and the actions of its relationships are applied.</summary>
		public void SkipItem(XmlDocument inDom, XmlDocument outDom)
		{
			Answer(outDom, () =>
			{
				XmlElement item = inDom.GetNotNullRequestItem(_errorLookup);
				string id = item.GetNotEmptyId(_errorLookup);
				foreach (XmlElement nested in item.ChildNodes.OfType<XmlElement>().Where(p => p.LocalName != "Relationships").Select(p => p["Item"]).Where(n => n != null))
				{
					ApplyNested(nested);
				}

				ApplyRelationships((XmlElement)item.CloneNode(true), id, null);
				WriteAnswer(_cacheItemType.GetItemType(item), item, new[] { id }, outDom);
			});
		}
	}
}

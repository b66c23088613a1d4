using System;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>Edits (updates) the Items in a request.</summary>
	public interface IEditItemModule
	{
		void EditItem(XmlDocument inDom, EditItemInstructions instructions, XmlDocument outDom);
	}

	/// <summary>The edit action's options.</summary>
	public class EditItemInstructions
	{
		public EditItemInstructions(UpdateItemInstructions updateInstructions)
		{
			UpdateInstructions = updateInstructions;
		}

		public UpdateItemInstructions UpdateInstructions { get; }

		/// <summary>Lets items in states whose lock settings forbid the update be updated.</summary>
		public bool IgnoreLockSettingsOnLCState { get; set; }
	}

	/// <summary>How an update differs from the plain update action.</summary>
	public class UpdateItemInstructions
	{
		/// <summary>
		/// Gives the value stored for a property from the value sent and whether it was set to
		/// null: null keeps the update's own value, a Property without a value leaves the column
		/// out.
		/// </summary>
		public Func<string, bool, UpdateGetDbCommandParameterArgs, Property<string>> OverrideValueForSpecialProperties { get; set; }
		public bool ResetLifeCycleMapForChangedClassification { get; set; } = true;
		/// <summary>True for a system property the update may write.</summary>
		public Func<string, bool> IsPropertyValueCanBeUpdated { get; set; }
		public bool AllowDoVersion { get; set; } = true;
		/// <summary>Runs in place of onBeforeUpdate with the item type, the item, its id and the ids updated.</summary>
		public Action<ItemTypeInfo, XmlDocument, string, string[]> RunCustomOnBeforeUpdateEventHandler { get; set; }
		/// <summary>Runs in place of onAfterUpdate with the item type and the ids updated.</summary>
		public Action<ItemTypeInfo, string[]> RunCustomOnAfterUpdateEventHandler { get; set; }
		public bool FloatRelatedItemOnRelationship { get; set; } = true;
		public bool HandleReleaseAndEffectiveDate { get; set; } = true;
		public bool AllowUpdatePreviousGenerations { get; set; }
	}

	/// <summary>What the update knows of the property whose value is being found.</summary>
	public class UpdateGetDbCommandParameterArgs
	{
		public PropertyInfo PropDescr { get; set; }
		public ItemTypeInfo ItemType { get; set; }
		public XmlElement Item { get; set; }
		/// <summary>The permission the item gets when the update changes permission_id.</summary>
		public string NewPermissionId { get; set; }
		/// <summary>For a relationship, its stored row.</summary>
		public UpdatableRelationshipInfo UpdatableRelationshipInfo { get; set; }
	}

	/// <summary>The stored values of a relationship being updated.</summary>
	public class UpdatableRelationshipInfo
	{
		public string related_id { get; set; }
	}
}

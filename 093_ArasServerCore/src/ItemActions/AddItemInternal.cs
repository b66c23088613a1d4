using System;
using System.Xml;
using Aras.Server.Core.Abstractions.Internal.ObjectModel.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>The add item action's options, handed to IAddItem.AddItem.</summary>
	public static class AddItemInternal
	{
		/// <summary>
		/// How an add differs from the plain add action: which relationships it follows, which
		/// events run and how the values of special properties are found.
		/// </summary>
		public class AddItemImplementationAdditionalInfo
		{
			/// <summary>The action a relationship must carry to be added with its source.</summary>
			public string ActionForRelationship { get; set; }
			/// <summary>Sets up the instructions of each relationship added with the item.</summary>
			public Action<AddItemImplementationAdditionalInfo> SetupAdditionalInfoForRelationships { get; set; }
			public bool RunNonRequiredServerEvents { get; set; } = true;
			/// <summary>Runs in place of onBeforeAdd with the item type and the request.</summary>
			public Action<ItemTypeInfo, XmlDocument> RunCustomOnBeforeAddEventHandler { get; set; }
			/// <summary>Runs in place of onAfterAdd with the item type and the new item's id.</summary>
			public Action<ItemTypeInfo, string> RunCustomOnAfterAddEventHandler { get; set; }
			/// <summary>Adds parameters to the insert command of the item with that id.</summary>
			public Action<InnovatorDBCommandParameterCollection, ItemTypeInfo, string> OnBeforeInsertHandler { get; set; }
			public bool FloatRelatedItemOnRelationship { get; set; } = true;
			/// <summary>
			/// Gives the value stored for a property from the value sent; a Property without a value
			/// leaves the column out.
			/// </summary>
			public Func<string, AddGetDbCommandParameterArgs, Property<string>> OverrideValueForSpecialProperties { get; set; }
			public Func<XmlElement, bool> IsRelationshipActionSupported { get; set; }
			public bool IgnoreSetStartLcState { get; set; }
			/// <summary>Runs after a versionable item is inserted.</summary>
			public Action<ItemTypeInfo, XmlElement> HandleVersionableItemAfterDbInsert { get; set; }
			public bool DoNotMarkItemModifiedWhenSettingPermission { get; set; }
			public Func<ItemTypeInfo, XmlElement, bool> IsRebuildKeyedNameRequired { get; set; }
			/// <summary>False: an item without an id is refused instead of given a new one.</summary>
			public bool GenerateMissingId { get; set; } = true;
		}
	}

	/// <summary>What the add knows of the property whose insert value is being found.</summary>
	public class AddGetDbCommandParameterArgs
	{
		public PropertyInfo PropDescr { get; set; }
		public ItemTypeInfo ItemType { get; set; }
		public string ItemId { get; set; }
		/// <summary>The lifecycle map the new item starts in.</summary>
		public LifeCycleMapInfo DefaultLcMap { get; set; }
		public XmlElement Item { get; set; }
	}
}

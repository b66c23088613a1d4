namespace Aras.CMF.PublicAPI
{
	/// <summary>
	/// Links an item type to an action through "related_id"; an unset id reads as an empty string.
	/// </summary>
	internal class ItemAction : RelationshipItemContext<ItemType>
	{
		/// <summary>
		/// Gets or sets the related item id.
		/// </summary>
		public string RelatedId
		{
			get
			{
				return Item.getProperty("related_id", string.Empty);
			}

			set
			{
				Item.setProperty("related_id", value);
			}
		}

		public ItemAction()
			: base("Item Action")
		{
		}
	}
}

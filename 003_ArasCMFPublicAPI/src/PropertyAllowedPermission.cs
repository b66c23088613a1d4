namespace Aras.CMF.PublicAPI
{
	/// <summary>
	/// Links a property to a permission through "related_id"; an unset id reads as an empty string.
	/// </summary>
	internal class PropertyAllowedPermission : RelationshipItemContext<DocumentElementPropertyType>
	{
		public PropertyAllowedPermission()
			: base("cmf_PropertyAllowedPermission")
		{
		}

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
	}
}

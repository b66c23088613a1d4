namespace Aras.CMF.PublicAPI
{
	/// <summary>
	/// Links an element to a permission through "related_id"; an unset id reads as an empty string.
	/// </summary>
	internal class ElementAllowedPermission : RelationshipItemContext<DocumentElementType>
	{
		public ElementAllowedPermission()
			: base("cmf_ElementAllowedPermission")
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

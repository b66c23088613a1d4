namespace Aras.ConversionFramework.Models.DAL
{
	using System.Globalization;
	using Aras.IOM;

	/// <summary>
	/// Represents an item that is related to another item (target) by relationship
	/// Let us say, we want to represent FileSourceMode for scheduling purposes:
	/// *ALWAYS this could be implemented as part of RelationshipItemContext.
	/// 
	/// Another example ConversionRuleFileType and File (source of relationship)
	/// and ConversionRule (target)
	/// </summary>
	/// <typeparam name="TSource">The item type that represents source</typeparam>
	/// <typeparam name="TRelated">The item type that represents related item</typeparam>
	/// <seealso cref="ItemContext" />
	public class RelationshipItemContext<TSource, TRelated> : ItemContext
		where TSource : ItemContext, new()
		where TRelated : ItemContext, new()
	{
		internal TSource SourceID { set; get; }

		internal TRelated RelatedID
		{
			get
			{
				// Each read wraps the related item in a new TRelated instance, so two reads give
				// different objects. Null when related_id holds no item.
				var relatedIDItem =
					this.Item.getPropertyItem("related_id");
				if (relatedIDItem == null)
				{
					return null;
				}
				else
				{
					var relatedIDInstance = new TRelated() { Item = relatedIDItem };
					return relatedIDInstance;
				}
			}

			set
			{
				this.Item.setPropertyItem("related_id", value.Item);
			}
		}

		internal int SortOrder
		{
			get
			{
				// sort_order must be set before reading: a missing value falls back to an empty
				// string, which int.Parse rejects with FormatException.
				return int.Parse(this.Item.getProperty("sort_order", string.Empty), CultureInfo.InvariantCulture);
			}

			set
			{
				// Invariant culture keeps the stored text parseable whatever the server culture
				// is.
				this.Item.setProperty("sort_order", value.ToString(CultureInfo.InvariantCulture));
			}
		}
	}
}

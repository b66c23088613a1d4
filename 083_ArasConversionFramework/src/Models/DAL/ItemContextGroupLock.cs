namespace Aras.ConversionFramework.Models.DAL
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// Lock items that implement ItemContext interface grouped by type
	/// </summary>
	/// <typeparam name="TSource">The type of the source.</typeparam>
	/// <seealso cref="System.IDisposable" />
	internal sealed class ItemContextGroupLock<TSource> : IDisposable
		where TSource : ItemContext
	{
		/// <summary>
		/// Kept as given and enumerated again in Dispose, so a lazy sequence is re-evaluated and
		/// must yield the same items at unlock time.
		/// </summary>
		private readonly IEnumerable<TSource> _items;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemContextGroupLock{TSource}" /> class.
		/// </summary>
		/// <param name="items">The items.</param>
		/// <exception cref="ArgumentNullException">items</exception>
		public ItemContextGroupLock(IEnumerable<TSource> items)
		{
			this._items = items ?? throw new ArgumentNullException(nameof(items));
			// Locking happens in the constructor, so a using block holds the locks for its body
			// and Dispose releases them.
			GroupByTypeAndCallAction(this._items, LockImpl);
		}

		/// <inheritdoc cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			GroupByTypeAndCallAction(this._items, UnlockImpl);
		}

		private static void UnlockImpl(IEnumerable<TSource> items, StringBuilder amlQueryBuilder)
		{
			if (!items.Any())
			{
				return;
			}

			var itemsInfo = items
				.Select(item => item.ID)
				.ToArray();
			var itemGroup = items.First();

			// One unlock element per type, with IDs comma-joined, e.g. IDs A and B give
			// idlist='A,B'.
			amlQueryBuilder.AppendFormat(CultureInfo.InvariantCulture, "<Item type='{0}' idlist='{1}' action='unlock'/>", itemGroup.Type, string.Join(",", itemsInfo));
		}

		private static void LockImpl(IEnumerable<TSource> items, StringBuilder amlQueryBuilder)
		{
			if (!items.Any())
			{
				return;
			}

			var itemsInfo = items
				.Select(item => item.ID)
				.ToArray();
			var itemGroup = items.First();

			// In order to lock items we can use IOM Item.lockItems method, but it applys aml query and method after is selected, it is the
			// reason why we need to lock items using the info from DB to avoid unnecessary roundtrips
			amlQueryBuilder.AppendFormat(CultureInfo.InvariantCulture, "<Item type='{0}' idlist='{1}' action='lock'/>", itemGroup.Type, string.Join(",", itemsInfo));
		}

		/// <summary>
		/// All type groups go into a single AML request, so each lock or unlock costs one roundtrip
		/// however many types there are. Empty input sends nothing.
		/// </summary>
		private static void GroupByTypeAndCallAction(IEnumerable<TSource> items, Action<IEnumerable<TSource>, StringBuilder> operationAction)
		{
			if (!items.Any())
			{
				return;
			}

			// The connection of the first item is used for every type group.
			var innovator = items.First().Item.getInnovator();

			var itemGroups = items
				.GroupBy(item => item.Type)
				.Select((itemGroup) => itemGroup);

			var amlQueryBuilder = new StringBuilder();
			amlQueryBuilder.Append("<AML>");
			foreach (var itemGroup in itemGroups)
			{
				if (itemGroup.Any())
				{
					operationAction(itemGroup, amlQueryBuilder);
				}
			}

			amlQueryBuilder.Append("</AML>");

			var response = innovator.applyAML(amlQueryBuilder.ToString());

			ItemContext.AssertItem(response);
		}
	}
}

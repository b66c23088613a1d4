namespace Aras.CMF.PublicAPI
{
	using Aras.IOM;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Represents a collection of <see cref="Item"/>s that corresponds to particular relationships. The collection is
	/// exposed as System.Collection.Generic.IList&lt;&gt;, so it's possible to add and remove relationships.
	/// </summary>
	/// <typeparam name="T">The type of elements the collection belongs to.</typeparam>
	/// <typeparam name="TSource">The type of source item that owns the relationships to which the collection is related.</typeparam>
	internal class RelationshipItemCollection<T, TSource> : IList<T>
		where T : RelationshipItemContext<TSource>, new()
		where TSource : ItemContext, new()
	{
		private IList<T> _list;

		/// <summary>
		/// Gets the name of the relationship type the collection corresponds to.
		/// </summary>
		private string RelationshipTypeName
		{

			get;
		}

		/// <summary>
		/// Gets the source item whose relationships correspond to the <see cref="RelationshipTypeName"/>.
		/// </summary>
		private TSource SourceItem
		{

			get;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RelationshipItemCollection&lt;T, TSource&gt;" /> class.
		/// </summary>
		/// <param name="sourceItem">The item whose relationships correspond to the <paramref name="relationshipName"/>.</param>
		/// <param name="relationshipName">The name of relationship that is related to the collection.</param>
		public RelationshipItemCollection(TSource sourceItem, string relationshipName)
		{
			// value can be null!
			this.SourceItem = sourceItem;

			this.RelationshipTypeName = relationshipName;
		}

		/// <summary>
		/// Binds <see cref="_list"/> to <see cref="SourceItem"/> relationships. Use it to refresh collection state.
		/// </summary>
		public void Bind()
		{
			// Unbind first so the old wrappers no longer point at this source when the list is
			// rebuilt.
			this.Unbind();

			_list = new List<T>();
			// The list is built lazily from the source item's relationships the first time any
			// member needs it.
			IOM.Item items = SourceItem.Item.getRelationships(RelationshipTypeName);

			var count = items.getItemCount();
			for (int i = 0; i < count; i++)
			{
				IOM.Item current = items.getItemByIndex(i);

				T newItemOwner = SourceItem.Context.New<T>(
					current,
					a =>
					{
					a.SourceID = SourceItem;
				});

				_list.Add(newItemOwner);
			}
		}

		internal void Unbind()
		{
			if (_list == null)
			{
				return;
			}

			foreach (T item in _list)
			{
				// Detaching clears only the wrapper's source link; the relationship stays on the
				// source item.
				item.SourceID = default(TSource);
			}

			_list.Clear();
			_list = null;
		}

		/// <summary>
		/// Re-binds each child (itself at any collection level) <see cref="Item"/> to according <see cref="Item"/>.
		/// Ensures children-parent relationships are the same for the <see cref="RelationshipItemCollection&lt;T, TSource&gt;"/> state.
		/// </summary>
		/// <param name="sourceItem">Source item whose child items need be bound.</param>
		public void RebindRecursive(IOM.Item sourceItem)
		{
			if (sourceItem == null)
			{
				throw new ArgumentNullException("sourceItem");
			}

			IOM.Item it = sourceItem.getRelationships(RelationshipTypeName);

			// Relies on the stored relationships being in the same order and at least as many as
			// the wrapped list.
			for (int i = 0; i < Count; i++)
			{
				IOM.Item rel = it.getItemByIndex(i);

				this[i].RebindRecursive(rel);
			}
		}

		/// <summary>
		/// Calls <see cref="Bind"/> if the internal list is not initialized.
		/// </summary>
		private void BindIfNotInitialized()
		{
			if (_list == null)
			{
				this.Bind();
			}
		}

		public int IndexOf(T item)
		{
			this.BindIfNotInitialized();
			return _list.IndexOf(item);
		}

		/// <summary>
		/// Not implemented.
		/// </summary>
		public void Insert(int index, T item)
		{
			throw new NotImplementedException("Insert");
		}

		/// <summary>
		/// Not implemented.
		/// </summary>
		public void RemoveAt(int index)
		{
			throw new NotImplementedException("RemoveAt");
		}

		/// <summary>
		/// Gets or sets an item at particular index from the collection.
		/// </summary>
		/// <param name="index">The index in collection to be accessed.</param>
		/// <returns>An instance of <typeparamref name="T"/> class.</returns>
		/// <exception cref="NotImplementedException">Thrown if attempt to set item occurs.</exception>
		public T this[int index]
		{
			get
			{
				this.BindIfNotInitialized();
				return _list[index];
			}

			set
			{
				throw new NotImplementedException("T this[int index]");
			}
		}

		/// <summary>
		/// Adds the relationship to the <see cref="ItemContext.Item" />
		/// which belongs to <see cref="SourceItem"/>. Sets the source item of the relationship.
		/// </summary>
		/// <param name="item">Context item wrapping the item that needs to be added.</param>
		public void Add(T item)
		{
			this.BindIfNotInitialized();

			// The relationship is added to the source item first, then the wrapper is linked and
			// rebound so its own child collections match the new item.
			SourceItem.Item.addRelationship(item.Item);
			item.SourceID = SourceItem;
			_list.Add(item);

			item.RebindRecursive(item.Item);
		}

		/// <summary>
		/// Not implemented. Throws exception.
		/// </summary>
		public void Clear()
		{
			throw new NotImplementedException("Clear");
		}

		public bool Contains(T item)
		{
			this.BindIfNotInitialized();
			return _list.Contains(item);
		}

		/// <summary>
		/// Not implemented. Throws exception.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex)
		{
			throw new NotImplementedException("CopyTo(T[] array, int arrayIndex)");
		}

		public int Count
		{
			get
			{
				this.BindIfNotInitialized();
				return _list.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating if the collection state can be changed.
		/// </summary>
		/// <value>
		/// Is a result of underlying collection state.
		/// </value>
		public bool IsReadOnly
		{
			get
			{
				this.BindIfNotInitialized();
				return _list.IsReadOnly;
			}
		}

		/// <summary>
		/// Removes <paramref name="item"/> from the collection and detaches it from the source item.
		/// </summary>
		/// <param name="item">The relationship item that needs to be removed from the collection.</param>
		/// <returns>True if the relationship was found and removed, false otherwise.</returns>
		public bool Remove(T item)
		{
			this.BindIfNotInitialized();
			if (_list.Remove(item))
			{
				// Removing drops the wrapper and its source link, and removes the relationship from
				// the source item.
				SourceItem.Item.removeRelationship(item.Item);
				item.SourceID = default(TSource);
				return true;
			}

			return false;
		}

		public IEnumerator<T> GetEnumerator()
		{
			this.BindIfNotInitialized();
			return _list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			this.BindIfNotInitialized();
			return _list.GetEnumerator();
		}
	}
}

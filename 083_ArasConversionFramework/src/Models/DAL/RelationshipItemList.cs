namespace Aras.ConversionFramework.Models.DAL
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Represents relationship list for given item pair (source-target) that is not belong to any generated package.
	///
	/// Let us say, we want to represent FileSourceMode for scheduling purposes:
	/// *ALWAYS this could be implemented as part of RelationshipItemContext.
	/// *GENERATEDANDMODIFIED this could be be implemented as RelationshipItemContext that keeps track on all changes including it's own changes (target).
	///
	/// Another example ConversionRuleFileType and File
	/// </summary>
	/// <typeparam name="T">The type of the t.</typeparam>
	/// <typeparam name="TSource">The type of the t source.</typeparam>
	/// <typeparam name="TRelated">The type of the t related.</typeparam>
	public class RelationshipItemList<T, TSource, TRelated> : IList<T>
		where T : RelationshipItemContext<TSource, TRelated>, new()
		where TSource : ItemContext, new()
		where TRelated : ItemContext, new()
	{
		private IList<T> _list = null;

		public RelationshipItemList(TSource sourceItem, string relationshipName)
		{
			// Nothing is loaded here; relationships are read on first access through
			// BindIfNotInitialized.
			this.SourceItem = sourceItem;
			this.RelationshipTypeName = relationshipName;
		}

		/// <summary>
		/// Gets the name of the relationship.
		/// </summary>
		/// <value>
		/// The name of the relationship.
		/// </value>
		private string RelationshipTypeName { get; }

		private TSource SourceItem { get; }

		internal void Bind()
		{
			// Any cached list is dropped and rebuilt from the source item's current relationships,
			// so wrappers handed out earlier are no longer in the list.
			this.Unbind();
			this._list = new List<T>();
			var relationshipItems = this.SourceItem.Item.getRelationships(this.RelationshipTypeName);
			int count = relationshipItems.getItemCount();
			for (int index = 0; index < count; index++)
			{
				var relationshipItem = relationshipItems.getItemByIndex(index);
				// Every wrapper gets SourceID set to this list's source item.
				var relatedItemCtx = new T() { Item = relationshipItem, SourceID = this.SourceItem };

				this._list.Add(relatedItemCtx);
			}
		}

		internal void Unbind()
		{
			if (this._list == null)
			{
				// Either Bind method wasn't called or items been unbound
				return;
			}

			this._list.Clear();
			this._list = null;
		}

		private void BindIfNotInitialized()
		{
			if (this._list == null)
			{
				this.Bind();
			}
		}

		/// <inheritdoc />
		public int IndexOf(T item)
		{
			this.BindIfNotInitialized();
			return this._list.IndexOf(item);
		}

		/// <inheritdoc />
		public void Insert(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			this.BindIfNotInitialized();
			// Insert marks the relationship for add before attaching it; Add attaches the item
			// with its action as it stands.
			item.Item.setAction("add");

			this.SourceItem.Item.addRelationship(item.Item);
			this._list.Insert(index, item);
		}

		/// <inheritdoc />
		public void RemoveAt(int index)
		{
			throw new NotImplementedException(nameof(RemoveAt));
		}

		/// <inheritdoc />
		public T this[int index]
		{
			get
			{
				this.BindIfNotInitialized();
				return this._list[index];
			}

			set => throw new NotImplementedException("T this[int index]");
		}

		/// <inheritdoc />
		public void Add(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			this.BindIfNotInitialized();
			this.SourceItem.Item.addRelationship(item.Item);
			this._list.Add(item);
		}

		/// <inheritdoc />
		public void Clear()
		{
			throw new NotImplementedException(nameof(Clear));
		}

		/// <inheritdoc />
		public bool Contains(T item)
		{
			this.BindIfNotInitialized();
			return this._list.Contains(item);
		}

		/// <inheritdoc />
		public void CopyTo(T[] array, int arrayIndex)
		{
			throw new NotImplementedException("CopyTo(T[] array, int arrayIndex)");
		}

		/// <inheritdoc />
		public int Count
		{
			get
			{
				this.BindIfNotInitialized();
				return this._list.Count;
			}
		}

		/// <inheritdoc />
		public bool IsReadOnly
		{
			get
			{
				this.BindIfNotInitialized();
				// Reports the inner List, which is writable.
				return this._list.IsReadOnly;
			}
		}

		/// <inheritdoc />
		public bool Remove(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			this.BindIfNotInitialized();

			// Matching uses the default equality of T, and the source item is detached only when
			// the entry was found in the list.
			if (this._list.Remove(item))
			{
				this.SourceItem.Item.removeRelationship(item.Item);
				// Cleared so the removed entry no longer points at this source.
				item.SourceID = null;
				return true;
			}

			return false;
		}

		/// <inheritdoc />
		public IEnumerator<T> GetEnumerator()
		{
			this.BindIfNotInitialized();
			// This is the inner List's enumerator, so Add, Insert or Remove during a foreach
			// throws InvalidOperationException.
			return this._list.GetEnumerator();
		}

		/// <inheritdoc />
		IEnumerator IEnumerable.GetEnumerator()
		{
			this.BindIfNotInitialized();
			return this._list.GetEnumerator();
		}
	}
}

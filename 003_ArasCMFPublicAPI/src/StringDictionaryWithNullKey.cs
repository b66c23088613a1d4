using System.Collections;
using System.Collections.Generic;
using System.Linq;

//A regular Dictionary<string, TValue> can't hold a value for a null key.
//This class is a StringDictionary which can contain value with null key.
//Also it can be used as ICollection<KeyValuePair<string, TValue>>
namespace Aras.CMF.PublicAPI {
	/// <summary>
	/// Dictionary that also stores one entry under a null key, kept outside the inner Dictionary,
	/// which rejects null keys.
	/// </summary>
	internal class StringDictionaryWithNullKey<TValue> :
		IDictionary<string, TValue>, ICollection<KeyValuePair<string, TValue>>, IEnumerable<KeyValuePair<string, TValue>> {
		//inner storage
		private readonly Dictionary<string, TValue> _innerDictionary = new Dictionary<string, TValue>();

		//the bool value that reflects whether a Dictionary contains "null key" or not.
		private bool _nullValueIsPresent;
		//"null key" value
		private TValue _nullValue;

		/// <inheritdoc />
		public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator() {
			//Wrapping a value if it was provided
			if (_nullValueIsPresent)
				yield return new KeyValuePair<string, TValue>(null, _nullValue);

			//Using Dictionary enumeration
			foreach (KeyValuePair<string, TValue> keyValuePair in _innerDictionary)
				yield return keyValuePair;
		}


		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		/// <inheritdoc />
		public void Add(KeyValuePair<string, TValue> item) {
			//Using non-null key a regular way.
			if (item.Key != null) {
				// Duplicate non-null keys throw from the inner Dictionary, the same as the
				// null-key branch.
				_innerDictionary.Add(item.Key, item.Value);
			}
			//Already has such value
			else if (_nullValueIsPresent) {
				// A second add under the null key throws ArgumentException, matching
				// Dictionary.Add for duplicates.
				ThrowKeyIsPresent();
			}
			//Using null key value here - let's add it
			else {
				// The flag, not the value, marks presence, so a stored default(TValue) still
				// counts as present.
				_nullValueIsPresent = true;
				_nullValue = item.Value;
			}
		}

		/// <inheritdoc />
		public void Clear() {
			// Resets the stored value so the old null-key value is no longer referenced after
			// clearing.
			_nullValueIsPresent = false;
			_nullValue = default(TValue);
			_innerDictionary.Clear();
		}

		/// <inheritdoc />
		public bool Contains(KeyValuePair<string, TValue> item) {
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex) {
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public bool Remove(KeyValuePair<string, TValue> item) {
			throw new System.NotSupportedException();
		}

		/// <inheritdoc />
		public int Count => _innerDictionary.Count + (_nullValueIsPresent ? 1 : 0);

		/// <inheritdoc />
		public bool IsReadOnly => false;

		/// <inheritdoc />
		public bool ContainsKey(string key) {
			// A null key never reaches the inner Dictionary, whose ContainsKey would throw on
			// null.
			return key == null
				? _nullValueIsPresent
				: _innerDictionary.ContainsKey(key);
		}

		/// <inheritdoc />
		public void Add(string key, TValue value) {
			if (key != null) {
				_innerDictionary.Add(key, value);
			} else if (_nullValueIsPresent) {
				ThrowKeyIsPresent();
			} else {
				_nullValueIsPresent = true;
				_nullValue = value;
			}
		}

		/// <summary>
		/// ThrowKeyIsPresent
		/// </summary>
		private static void ThrowKeyIsPresent() {
			throw new System.ArgumentException("Null value has been already set.");
		}

		/// <inheritdoc />
		public bool Remove(string key) {
			if (key != null) {
				return _innerDictionary.Remove(key);
			}

			// Removing an absent null key returns false without changing state, as
			// Dictionary.Remove does.
			if (!_nullValueIsPresent) {
				return false;
			}
			_nullValueIsPresent = false;
			_nullValue = default(TValue);
			return true;
		}

		/// <inheritdoc />
		public bool TryGetValue(string key, out TValue value) {
			if (key != null)
				return _innerDictionary.TryGetValue(key, out value);

			// On a miss, value is default(TValue) because the slot is reset on Clear and Remove.
			value = _nullValue;
			return _nullValueIsPresent;
		}

		/// <inheritdoc />
		public TValue this[string key] {
			get {
				if (key != null)
					return _innerDictionary[key];
				// A missing null key throws KeyNotFoundException, like a missing ordinary key.
				if (_nullValueIsPresent)
					return _nullValue;

				throw new System.Collections.Generic.KeyNotFoundException();
			}

			set {
				if (key != null) {
					_innerDictionary[key] = value;
				} else {
					// The indexer setter adds or overwrites the null-key entry and never throws on
					// duplicates, unlike Add.
					_nullValueIsPresent = true;
					_nullValue = value;
				}
			}
		}

		/// <inheritdoc />
		public ICollection<string> Keys {
			get {
				// Returns read-only snapshots with the null key first, in the same order as
				// enumeration, so Keys and Values stay aligned.
				var enumerable = _innerDictionary.Keys.ToList();
				if (_nullValueIsPresent)
					enumerable.Insert(0, default(string));
				return enumerable.AsReadOnly();
			}
		}

		/// <inheritdoc />
		public ICollection<TValue> Values {
			get {
				var enumerable = _innerDictionary.Values.ToList();
				if (_nullValueIsPresent)
					enumerable.Insert(0, _nullValue);
				return enumerable.AsReadOnly();
			}
		}

	}
}

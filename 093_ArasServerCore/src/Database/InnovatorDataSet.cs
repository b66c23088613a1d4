/*
 * Loads all rows of an IDataReader into a DataTable and walks them with a cursor. The cursor only
 * moves forward through MoveNext or back to the start through MoveFirst. Row access reads the
 * current row and throws once the cursor is past the last row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// The rows of one select, read into memory, positioned on the first row. Column names are
	/// matched without regard to case.
	/// </summary>
	public class InnovatorDataSet : IInnovatorDataSet
	{
		private readonly DataTable _table;
		private int _position;

		public InnovatorDataSet(IDataReader reader)
		{
			_table = new DataTable { Locale = CultureInfo.InvariantCulture };
			// Reads the whole reader when the object is built.
			_table.Load(reader);
		}

		public bool Eof => _position >= _table.Rows.Count;

		public int FieldCount => _table.Columns.Count;

		public string GetName(int index) => _table.Columns[index].ColumnName;

		public bool HasRows => _table.Rows.Count > 0;

		public int RowsNumber => _table.Rows.Count;

		public Array Fields => CurrentRow.ItemArray;

		/// <summary>
		/// Reached after MoveNext passes the last row, and immediately on an empty result.
		/// </summary>
		private DataRow CurrentRow => Eof ? throw new InvalidOperationException("No current row.") : _table.Rows[_position];

		public object this[string name] => CurrentRow[name];

		public object this[string name, object defaultValue] => IsNull(name) ? defaultValue : CurrentRow[name];

		public object this[int index] => CurrentRow[index];

		public object this[int index, object defaultValue] => CurrentRow.IsNull(index) ? defaultValue : CurrentRow[index];

		public bool MoveNext()
		{
			// At Eof the position stays put, so repeated calls keep returning false.
			if (!Eof)
				_position++;
			return !Eof;
		}

		public void MoveFirst() => _position = 0;

		public bool IsNull(string name) => CurrentRow.IsNull(name);

		public T GetValue<T>(string name) => GetValue(name, default(T));

		public T GetValue<T>(string name, T defaultValue)
		{
			if (IsNull(name))
				return defaultValue;
			object value = CurrentRow[name];
			// A value already of type T is returned as is. Otherwise it is converted, so an int
			// column holding 1 read as string gives "1". For int? the conversion targets int.
			if (value is T typed)
				return typed;
			Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}

		public T GetValue<T>(int index) => GetValue(_table.Columns[index].ColumnName, default(T));

		public IEnumerable<IInnovatorDataSet> Enumerate()
		{
			// Yields this same object once per row, starting from the current position. It does
			// not rewind first.
			for (; !Eof; MoveNext())
				yield return this;
		}

		public void Dispose() => _table.Dispose();
	}
}

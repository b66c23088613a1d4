// Part of the SQL Server stand-in: reads SQLite rows back as SQL Server types them, from the declared
// column types (INT as Int32, DATETIME as DateTime, ...); a computed column's whole number is an Int32.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerOnSqlite
{
	internal sealed class TypedReader : DbDataReader
	{
		private static readonly Regex StoredDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d+)?$", RegexOptions.CultureInvariant);
		private readonly DbDataReader _inner;
		private readonly IDisposable _owner;
		private Type[] _types;

		public TypedReader(DbDataReader inner, IDisposable owner)
		{
			_inner = inner;
			_owner = owner;
			ReadTypes();
		}

		private void ReadTypes()
		{
			_types = new Type[_inner.FieldCount];
			for (int i = 0; i < _types.Length; i++)
				_types[i] = TypeOf(_inner.GetDataTypeName(i));
		}

		/// <summary>Null for a column with no declared type: its values are typed one by one.</summary>
		private static Type TypeOf(string declared)
		{
			string type = (declared ?? string.Empty).ToUpperInvariant();
			int paren = type.IndexOf('(');
			if (paren >= 0)
				type = type.Substring(0, paren);
			switch (type.Trim())
			{
				case "INT": case "INTEGER": return typeof(int);
				case "BIGINT": return typeof(long);
				case "SMALLINT": return typeof(short);
				case "TINYINT": return typeof(byte);
				case "BIT": return typeof(bool);
				case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": return typeof(DateTime);
				case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return typeof(decimal);
				case "FLOAT": case "REAL": return typeof(double);
				// UNIQUEIDENTIFIER and DATETIMEOFFSET columns come back as strings here, where
				// SqlDataReader returns Guid and DateTimeOffset values.
				case "CHAR": case "VARCHAR": case "NCHAR": case "NVARCHAR": case "NTEXT": case "XML": case "UNIQUEIDENTIFIER": case "SYSNAME": case "DATETIMEOFFSET": return typeof(string);
				case "VARBINARY": case "BINARY": case "IMAGE": return typeof(byte[]);
				default: return null;
			}
		}

		public override object GetValue(int ordinal)
		{
			if (_inner.IsDBNull(ordinal))
				return DBNull.Value;
			object value = _inner.GetValue(ordinal);
			Type type = _types[ordinal];
			if (type == null)
			{
				if (value is long l && l >= int.MinValue && l <= int.MaxValue)
					return (int)l;
				if (value is string s && StoredDate.IsMatch(s))
					return Functions.ToDate(s);
				return value;
			}
			if (type == typeof(int))
				return value is long n && n >= int.MinValue && n <= int.MaxValue ? (int)n : Convert.ChangeType(value, typeof(long), CultureInfo.InvariantCulture);
			if (type == typeof(DateTime))
				return Functions.ToDate(value);
			if (type == typeof(bool))
				return value is string b ? b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			if (type == typeof(string))
				return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type == typeof(byte[]))
				return value;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public override Type GetFieldType(int ordinal) => _types[ordinal] ?? typeof(object);

		public override DataTable GetSchemaTable()
		{
			var schema = new DataTable("SchemaTable") { Locale = CultureInfo.InvariantCulture };
			schema.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
			schema.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
			schema.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
			schema.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
			schema.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
			schema.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
			schema.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
			for (int i = 0; i < FieldCount; i++)
				schema.Rows.Add(GetName(i), i, -1, GetFieldType(i), true, false, false);
			return schema;
		}

		public override bool NextResult()
		{
			bool next = _inner.NextResult();
			if (next)
				ReadTypes();
			return next;
		}

		public override void Close()
		{
			_inner.Close();
			_owner?.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		public override bool Read() => _inner.Read();
		public override int FieldCount => _inner.FieldCount;
		public override bool HasRows => _inner.HasRows;
		public override bool IsClosed => _inner.IsClosed;
		public override int RecordsAffected => _inner.RecordsAffected;
		public override int Depth => _inner.Depth;
		public override string GetName(int ordinal) => _inner.GetName(ordinal);
		public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
		public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
		public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
		public override object this[int ordinal] => GetValue(ordinal);
		public override object this[string name] => GetValue(GetOrdinal(name));
		public override int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}
		public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override char GetChar(int ordinal) => GetString(ordinal)[0];
		public override DateTime GetDateTime(int ordinal) => Functions.ToDate(_inner.GetValue(ordinal));
		public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override Guid GetGuid(int ordinal) => Guid.Parse(GetString(ordinal));
		public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		public override IEnumerator GetEnumerator() => new DbEnumerator(this, closeReader: false);
	}
}

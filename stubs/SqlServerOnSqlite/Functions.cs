// Part of the SQL Server stand-in: the T-SQL built-in functions SQLite lacks, as functions of each
// connection. Dates are kept as text in the form Microsoft.Data.Sqlite binds DateTime values in.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SqlServerOnSqlite
{
	internal static class Functions
	{
		public const string DateFormat = "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF";

		public static void Register(SqliteConnection c)
		{
			// getdate and getutcdate give the same up-to-seven-digit fraction as sysdatetime,
			// where SQL Server rounds them to datetime precision.
			c.CreateFunction("getdate", () => Text(DateTime.Now), false);
			c.CreateFunction("sysdatetime", () => Text(DateTime.Now), false);
			c.CreateFunction("getutcdate", () => Text(DateTime.UtcNow), false);
			c.CreateFunction("sysutcdatetime", () => Text(DateTime.UtcNow), false);
			c.CreateFunction("newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
			// Always matches case-insensitively, whatever the collation, unlike SQL Server.
			c.CreateFunction<object, object, object>("charindex", (s, t) => CharIndex(s, t, null, StringComparison.OrdinalIgnoreCase), true);
			c.CreateFunction<object, object, object, object>("charindex", (s, t, start) => CharIndex(s, t, start, StringComparison.OrdinalIgnoreCase), true);
			c.CreateFunction<object, object, object>("charindex_bin", (s, t) => CharIndex(s, t, null, StringComparison.Ordinal), true);
			c.CreateFunction<object, object, object, object>("charindex_bin", (s, t, start) => CharIndex(s, t, start, StringComparison.Ordinal), true);
			c.CreateFunction<string, object, object, object>("dateadd", (part, n, d) => IsNull(n) || IsNull(d) ? null : Text(DateAdd(part, System.Convert.ToDouble(n, CultureInfo.InvariantCulture), ToDate(d))), true);
			c.CreateFunction<string, object, object, object>("datediff", (part, a, b) => IsNull(a) || IsNull(b) ? null : DateDiff(part, ToDate(a), ToDate(b)), true);
			c.CreateFunction<string, object, object>("datepart", (part, d) => IsNull(d) ? null : DatePart(part, ToDate(d)), true);
			c.CreateFunction<object, object>("year", d => IsNull(d) ? null : ToDate(d).Year, true);
			c.CreateFunction<object, object>("month", d => IsNull(d) ? null : ToDate(d).Month, true);
			c.CreateFunction<object, object>("day", d => IsNull(d) ? null : ToDate(d).Day, true);
			c.CreateFunction<object, object, object>("at_time_zone", (d, zone) => IsNull(d) || IsNull(zone) ? null : AtTimeZone(d, (string)zone), true);
			c.CreateFunction<string, object, object, object>("tsql_convert", (type, value, style) => Convert(type, value, style), true);
			c.CreateFunction<string, object, object, object>("tsql_try_convert", (type, value, style) =>
			{
				try { return Convert(type, value, style); }
				catch (FormatException) { return null; }
				catch (OverflowException) { return null; }
			}, true);
			c.CreateFunction<object, object, object>("tsql_add", Add, true);
			// A negative length gives an empty string here, where SQL Server's LEFT and RIGHT
			// raise an error.
			c.CreateFunction<object, object, object>("tsql_left", (s, n) => IsNull(s) || IsNull(n) ? null : Str(s).Substring(0, Math.Min(Str(s).Length, Math.Max(0, System.Convert.ToInt32(n, CultureInfo.InvariantCulture)))), true);
			c.CreateFunction<object, object, object>("tsql_right", (s, n) => IsNull(s) || IsNull(n) ? null : Str(s).Substring(Math.Max(0, Str(s).Length - System.Convert.ToInt32(n, CultureInfo.InvariantCulture))), true);
			// A negative count gives an empty string here, while SQL Server's REPLICATE and SPACE
			// return NULL.
			c.CreateFunction<object, object, object>("replicate", (s, n) => IsNull(s) || IsNull(n) ? null : string.Concat(Enumerable.Repeat(Str(s), Math.Max(0, System.Convert.ToInt32(n, CultureInfo.InvariantCulture)))), true);
			c.CreateFunction<object, object>("space", n => IsNull(n) ? null : new string(' ', Math.Max(0, System.Convert.ToInt32(n, CultureInfo.InvariantCulture))), true);
			c.CreateFunction<object, object>("reverse", s => IsNull(s) ? null : new string(Str(s).Reverse().ToArray()), true);
			// Any separator length is accepted here, while SQL Server's STRING_SPLIT requires a
			// single character.
			c.CreateFunction<object, object, object>("string_split", (s, separator) => IsNull(s) ? "[]" : JsonSerializer.Serialize(Str(s).Split(Str(separator))), true);
			c.CreateFunction<object, object>("objname", name => IsNull(name) ? null : ObjectName(Str(name)), true);
		}

		private static bool IsNull(object value) => value == null || value is DBNull;

		private static string Str(object value) => value as string ?? System.Convert.ToString(value, CultureInfo.InvariantCulture);

		public static string Text(DateTime value) => value.ToString(DateFormat, CultureInfo.InvariantCulture);

		/// <summary>A stored date: text in any common form (with an offset only after AT TIME ZONE), or days since 1900-01-01.</summary>
		public static DateTime ToDate(object value)
		{
			if (value is string s)
			{
				s = s.Trim();
				if (s.Length == 0)
					return new DateTime(1900, 1, 1);
				if (s.Length == 8 && s.All(char.IsDigit))
					return DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
				if (HasOffset(s))
					return DateTimeOffset.Parse(s, CultureInfo.InvariantCulture).DateTime;
				return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
			}
			if (value is DateTime d)
				return d;
			return new DateTime(1900, 1, 1).AddDays(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
		}

		private static bool HasOffset(string s) => s.Length > 19 && (s.EndsWith("Z", StringComparison.Ordinal) || s.LastIndexOfAny(new[] { '+', '-' }) > 16);

		private static object CharIndex(object needle, object haystack, object start, StringComparison comparison)
		{
			if (IsNull(needle) || IsNull(haystack))
				return null;
			string text = Str(haystack);
			int from = IsNull(start) ? 0 : Math.Max(0, System.Convert.ToInt32(start, CultureInfo.InvariantCulture) - 1);
			if (from >= text.Length)
				return 0;
			return text.IndexOf(Str(needle), from, comparison) + 1;
		}

		private static string Part(string part)
		{
			switch (part.ToLowerInvariant())
			{
				case "yy": case "yyyy": return "year";
				case "qq": case "q": return "quarter";
				case "mm": case "m": return "month";
				case "dy": case "y": return "dayofyear";
				case "dd": case "d": return "day";
				case "wk": case "ww": return "week";
				case "dw": case "w": return "weekday";
				case "hh": return "hour";
				case "mi": case "n": return "minute";
				case "ss": case "s": return "second";
				case "ms": return "millisecond";
				default: return part.ToLowerInvariant();
			}
		}

		private static DateTime DateAdd(string part, double n, DateTime d)
		{
			int i = (int)Math.Truncate(n);
			switch (Part(part))
			{
				case "year": return d.AddYears(i);
				case "quarter": return d.AddMonths(3 * i);
				case "month": return d.AddMonths(i);
				case "dayofyear": case "day": case "weekday": return d.AddDays(i);
				case "week": return d.AddDays(7 * i);
				case "hour": return d.AddHours(i);
				case "minute": return d.AddMinutes(i);
				case "second": return d.AddSeconds(i);
				case "millisecond": return d.AddMilliseconds(i);
				// Only parts down to millisecond are known, so microsecond, nanosecond and other
				// parts SQL Server accepts throw here.
				default: throw new SqliteException("Invalid date part " + part + ".", 1);
			}
		}

		/// <summary>As T-SQL counts: the boundaries of the part crossed between a and b.</summary>
		private static long DateDiff(string part, DateTime a, DateTime b)
		{
			switch (Part(part))
			{
				case "year": return b.Year - a.Year;
				case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
				case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
				case "dayofyear": case "day": case "weekday": return (long)(b.Date - a.Date).TotalDays;
				case "week": return ((long)(b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays) / 7;
				case "hour": return Ticks(b, TimeSpan.TicksPerHour) - Ticks(a, TimeSpan.TicksPerHour);
				case "minute": return Ticks(b, TimeSpan.TicksPerMinute) - Ticks(a, TimeSpan.TicksPerMinute);
				case "second": return Ticks(b, TimeSpan.TicksPerSecond) - Ticks(a, TimeSpan.TicksPerSecond);
				case "millisecond": return Ticks(b, TimeSpan.TicksPerMillisecond) - Ticks(a, TimeSpan.TicksPerMillisecond);
				default: throw new SqliteException("Invalid date part " + part + ".", 1);
			}
		}

		private static long Ticks(DateTime d, long unit) => d.Ticks / unit;

		private static int DatePart(string part, DateTime d)
		{
			switch (Part(part))
			{
				case "year": return d.Year;
				case "quarter": return (d.Month - 1) / 3 + 1;
				case "month": return d.Month;
				case "dayofyear": return d.DayOfYear;
				case "day": return d.Day;
				case "week": return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
				// Sunday is always 1, as under SQL Server's default DATEFIRST, and SET DATEFIRST
				// has no effect here.
				case "weekday": return (int)d.DayOfWeek + 1;
				case "hour": return d.Hour;
				case "minute": return d.Minute;
				case "second": return d.Second;
				case "millisecond": return d.Millisecond;
				default: throw new SqliteException("Invalid date part " + part + ".", 1);
			}
		}

		/// <summary>A date without an offset is taken to be in the zone; one with an offset is converted to it.</summary>
		private static string AtTimeZone(object value, string zone)
		{
			var timeZone = TimeZoneInfo.FindSystemTimeZoneById(zone);
			DateTimeOffset result;
			if (value is string s && HasOffset(s.Trim()))
				result = TimeZoneInfo.ConvertTime(DateTimeOffset.Parse(s, CultureInfo.InvariantCulture), timeZone);
			else
			{
				DateTime d = DateTime.SpecifyKind(ToDate(value), DateTimeKind.Unspecified);
				result = new DateTimeOffset(d, timeZone.GetUtcOffset(d));
			}
			return result.ToString(DateFormat + " zzz", CultureInfo.InvariantCulture);
		}

		/// <summary>T-SQL's + on values SQLite types only at run time: two strings join, else numbers add.</summary>
		private static object Add(object a, object b)
		{
			if (IsNull(a) || IsNull(b))
				return null;
			if (a is string || b is string)
			{
				// A non-numeric string plus a number concatenates here, where SQL Server fails
				// converting the string.
				if (a is string && b is string || !IsNumber(a) || !IsNumber(b))
					return Str(a) + Str(b);
			}
			if (a is long x && b is long y)
				return x + y;
			return System.Convert.ToDouble(a, CultureInfo.InvariantCulture) + System.Convert.ToDouble(b, CultureInfo.InvariantCulture);
		}

		private static bool IsNumber(object value) => !(value is string s) || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

		private static object Convert(string type, object value, object style)
		{
			if (IsNull(value))
				return null;
			switch (type)
			{
				case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
					if (!IsNull(style) && (value is string || value is DateTime) && TryFormatDate(value, System.Convert.ToInt32(style, CultureInfo.InvariantCulture), out string formatted))
						return formatted;
					return Str(value);
				case "datetime": case "datetime2": case "smalldatetime":
					return Text(ToDate(value));
				case "date":
					return ToDate(value).ToString("yyyy\\-MM\\-dd", CultureInfo.InvariantCulture);
				case "datetimeoffset":
					return value is string o && HasOffset(o.Trim()) ? o : Text(ToDate(value)) + " +00:00";
				case "int": case "bigint": case "smallint": case "tinyint":
					// Every integer type gives a long with no range check, so a value too large
					// for int or tinyint is kept, where SQL Server overflows.
					return value is string t ? long.Parse(t.Trim(), CultureInfo.InvariantCulture) : (long)Math.Truncate(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
				case "bit":
					// Any string but 0 or false gives 1, while SQL Server accepts only numbers and
					// TRUE or FALSE.
					return value is string b ? (b.Trim() == "0" || b.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0 : 1) : System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0;
				case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney":
					// Decimal, numeric and money become a double here, not SQL Server's exact
					// decimal.
					return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
				default:
					return value is byte[] ? value : Str(value);
			}
		}

		private static bool TryFormatDate(object value, int style, out string formatted)
		{
			formatted = null;
			DateTime d;
			if (value is DateTime date)
				d = date;
			else if (!DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d) || ((string)value).Trim().Length < 10)
				return false;
			string format;
			switch (style)
			{
				case 126: case 127: format = d.Millisecond == 0 ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.fff"; break;
				case 120: case 20: format = "yyyy-MM-dd HH:mm:ss"; break;
				case 121: case 21: format = "yyyy-MM-dd HH:mm:ss.fff"; break;
				case 112: format = "yyyyMMdd"; break;
				case 23: format = "yyyy-MM-dd"; break;
				case 101: format = "MM/dd/yyyy"; break;
				case 103: format = "dd/MM/yyyy"; break;
				case 104: format = "dd.MM.yyyy"; break;
				case 108: format = "HH:mm:ss"; break;
				case 111: format = "yyyy/MM/dd"; break;
				// Every style not listed, including valid ones such as 102 or 105, gives the style
				// 0 form here.
				default: format = "MMM d yyyy h:mmtt"; break;
			}
			formatted = d.ToString(format, CultureInfo.InvariantCulture);
			return true;
		}

		/// <summary>"innovator.[GenerateTableOfIDs]" gives innovator.generatetableofids, "tempdb..#x" temp.#x, a bare name the innovator schema's.</summary>
		public static string ObjectName(string name)
		{
			var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']', '"')).ToList();
			string baseName = parts[parts.Count - 1];
			string schema = baseName.StartsWith("#", StringComparison.Ordinal) ? "temp"
				: parts.Count > 1 && parts[parts.Count - 2].Length > 0 && !parts[parts.Count - 2].Equals("dbo", StringComparison.OrdinalIgnoreCase) ? parts[parts.Count - 2] : "innovator";
			return (schema + "." + baseName).ToLowerInvariant();
		}
	}
}

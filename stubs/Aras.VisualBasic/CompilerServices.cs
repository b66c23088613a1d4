// Stand-in for the maker's Aras.VisualBasic assembly: the conversion and comparison helpers the
// server parts call, handed on to the Visual Basic runtime that ships with .NET.
using System;
using VB = Microsoft.VisualBasic.CompilerServices;

namespace Aras.VisualBasic.CompilerServices
{
	public static class Conversions
	{
		public static bool ToBoolean(object value) => VB.Conversions.ToBoolean(value);

		public static DateTime ToDate(object value) => VB.Conversions.ToDate(value);

		public static short ToShort(object value) => VB.Conversions.ToShort(value);

		public static int ToInteger(object value) => VB.Conversions.ToInteger(value);

		public static long ToLong(object value) => VB.Conversions.ToLong(value);

		public static string ToString(object value) => VB.Conversions.ToString(value);
	}

	public static class Operators
	{
		/// <summary>Negative, zero or positive as left sorts before, with or after right.</summary>
		public static int CompareString(string left, string right, bool textCompare) => VB.Operators.CompareString(left, right, textCompare);
	}
}

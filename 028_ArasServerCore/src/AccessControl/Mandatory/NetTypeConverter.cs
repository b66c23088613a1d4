/*
 * Maps an Innovator data type to the .NET type that holds its values. String, List and Item map to
 * string, and Boolean always maps to bool. Integer, Float, Decimal and Date map to their value
 * types, made nullable when isRequired is false. Any other data type throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal class NetTypeConverter
	{
		internal static Type GetNetType(InnovatorDataType innovatorDataType, bool isRequired = true)
		{
			switch (innovatorDataType)
			{
				case InnovatorDataType.String:
				case InnovatorDataType.List:
				case InnovatorDataType.Item:
					return typeof(string);
				case InnovatorDataType.Integer:
					return isRequired ? typeof(int) : typeof(int?);
				case InnovatorDataType.Float:
					return isRequired ? typeof(double) : typeof(double?);
				case InnovatorDataType.Decimal:
					return isRequired ? typeof(decimal) : typeof(decimal?);
				case InnovatorDataType.Boolean:
					return typeof(bool);
				case InnovatorDataType.Date:
					return isRequired ? typeof(DateTime) : typeof(DateTime?);
			}

			throw new ArgumentOutOfRangeException(nameof(innovatorDataType));
		}
	}
}

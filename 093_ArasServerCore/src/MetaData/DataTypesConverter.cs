using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
	/// <summary>Between a property's data type and its data_type name in AML.</summary>
	public static class DataTypesConverter
	{
		private static readonly Dictionary<InnovatorDataType, string> Names = new()
		{
			[InnovatorDataType.String] = "string",
			[InnovatorDataType.Text] = "text",
			[InnovatorDataType.Integer] = "integer",
			[InnovatorDataType.Float] = "float",
			[InnovatorDataType.Decimal] = "decimal",
			[InnovatorDataType.Date] = "date",
			[InnovatorDataType.Boolean] = "boolean",
			[InnovatorDataType.Item] = "item",
			[InnovatorDataType.List] = "list",
			[InnovatorDataType.FilterList] = "filter list",
			[InnovatorDataType.Color] = "color",
			[InnovatorDataType.ColorList] = "color list",
			[InnovatorDataType.Image] = "image",
			[InnovatorDataType.MD5] = "md5",
			[InnovatorDataType.Sequence] = "sequence",
			[InnovatorDataType.Federated] = "federated",
			[InnovatorDataType.Foreign] = "foreign",
			[InnovatorDataType.FormattedText] = "formatted text",
			[InnovatorDataType.MultilingualString] = "ml_string",
			[InnovatorDataType.MultiValueList] = "mv_list",
			[InnovatorDataType.GlobalVersion] = "global_version",
			[InnovatorDataType.Id] = "id",
			[InnovatorDataType.Token] = "token",
		};

		/// <summary>The AML name; an empty string for a type with none.</summary>
		public static string InnDataTypesToString(this InnovatorDataType dataType) =>
			Names.TryGetValue(dataType, out var name) ? name : string.Empty;

		/// <summary>The type of an AML name, in any case; default(InnovatorDataType) for an unknown name.</summary>
		public static InnovatorDataType StringToInnDataTypes(string name) =>
			Names.FirstOrDefault(p => string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase)).Key;
	}
}

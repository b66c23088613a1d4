namespace Aras.Server.Core
{
	/// <summary>
	/// Data type of an item property. default(InnovatorDataType) names no type.
	/// </summary>
	public enum InnovatorDataType
	{
		String = 1,
		Text,
		Integer,
		Float,
		Decimal,
		Date,
		Boolean,
		Item,
		List,
		FilterList,
		Color,
		ColorList,
		Image,
		MD5,
		Sequence,
		Federated,
		Foreign,
		FormattedText,
		MultilingualString,
		MultiValueList,
		GlobalVersion,
		Id,
		UnsignedBigInt,
		ThisItem,
		MultiList,
		WebText,
		SimpleSearch,
		FormatString,
		Grid,
		FSN,
		Vault,
		TextFile,
		Photo,
		ItemIsVersionable,
		/// <summary>A property that holds a function protection token.</summary>
		Token,
		/// <summary>A table-valued command parameter (a DataTable of a user-defined table type).</summary>
		Structured,
	}
}

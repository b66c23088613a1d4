using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.QueryBuilder.GetItemProxy
{
	/// <summary>
	/// The instance of the class converts the criteria filter created specifically for 
	/// the exists container (The instance of the <see cref="ExistsProperty"/>) to an SQL query block.
	/// </summary>
	internal class ExistsPropertyInfoSqlQueryBuilder : AggregatePropertyInfoSqlQueryBuilder<ExistsProperty>
	{
		/// <summary>
		/// Creates the instance of the class <see cref="ExistsPropertyInfoSqlQueryBuilder"/>
		/// </summary>
		internal ExistsPropertyInfoSqlQueryBuilder(ExistsProperty existsProperty) : base(existsProperty)
		{
		}

		/// <summary>
		/// An EXISTS subquery is already boolean, so no comparison sign follows it.
		/// </summary>
		protected override string GetSignByCondition(string condition)
		{
			return string.Empty;
		}

		/// <summary>
		/// The subquery always uses EXISTS and selects the constant 1, since only the presence of a
		/// row matters.
		/// </summary>
		protected override AggregatePropertySqlTemplate GetSqlTemplate()
		{
			return new AggregatePropertySqlTemplate("EXISTS(\r\n" +
			                                        "\t\t\t\t\tSELECT 1\r\n" +
			                                        "\t\t\t\t\tFROM {0}\r\n" +
			                                        "\t\t\t\t\tWHERE {1}\r\n" +
			                                        "\t\t\t\t)", 
				true);
		}
	}
}

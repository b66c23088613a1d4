/*
 * Adapts the aggregate SQL builder to MinProperty by setting the SQL aggregate name to MIN;
 * everything else comes from the base.
 */
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
	internal class MinPropertyInfoSqlQueryBuilder : AggregatePropertyInfoSqlQueryBuilder<MinProperty>
	{
		#region Constructors

        internal MinPropertyInfoSqlQueryBuilder(MinProperty minProperty) : base(minProperty)
        {
			_sqlAggregateName = "MIN";
		}

		#endregion
	}
}

/*
 * Reads xProperty values for a set of items with one generated SQL select, returning item id to
 * xProperty name to typed value. With no item ids or no requested xProperties it returns an empty
 * dictionary without querying. Each row holds an ID column and, per xProperty, a value column and
 * a "$IS_DEFINED" flag column.
 */
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.Core.AccessControl.Mandatory.Extensions;
using Aras.Server.Core.DBClasses;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions.Mac.XProperty
{
    internal class FetchXPropertiesByItemId :
        IQuery<XPropertiesByItemIdQueryContext,
        IDictionary<string, IReadOnlyDictionary<string, object>>>
    {
        private readonly IXPropertiesSqlGenerator _xPropertiesSqlGenerator;
        private readonly IDatabase _database;

        public FetchXPropertiesByItemId(IXPropertiesSqlGenerator xPropertiesSqlGenerator, IDatabase database)
        {
            _xPropertiesSqlGenerator = xPropertiesSqlGenerator;
            _database = database;
        }

        public IDictionary<string, IReadOnlyDictionary<string, object>> Ask(
            XPropertiesByItemIdQueryContext queryContext)
        {
            var result = new Dictionary<string, IReadOnlyDictionary<string, object>>();

            // The generator is never reached with empty input, so it always gets at least one item
            // id and one xProperty.
            if (!queryContext.ItemIds.Any() || !queryContext.MetadataXProperties.Any())
            {
                return result;
            }

            var sqlPackage = _xPropertiesSqlGenerator.GetSqlQuery(queryContext);

            var queryResult = _database.InnDatabase.ExecuteSelectCommand(
                sqlPackage.Sql, parameters: sqlPackage.Parameters);

            foreach (var row in queryResult.Enumerate())
            {
                var xPropertiesValues = new Dictionary<string, object>();

                foreach (var xProperty in queryContext.MetadataXProperties)
                {
                    // A null flag means the xProperty is not defined on that item, so its name is
                    // left out rather than added with a null value.
                    var isXPropertyDefined = row.GetValue<byte?>($"{xProperty.Name}$IS_DEFINED");

                    if (!isXPropertyDefined.HasValue)
                    {
                        continue;
                    }

                    var propName = xProperty.Name;
                    // The .NET type comes from the data type together with the required flag.
                    var propType = NetTypeConverter.GetNetType(xProperty.DataType, xProperty.IsRequired);
                    var propValue = row.GetValueOfType(propName, propType);
                    
                    xPropertiesValues.Add(propName, propValue);
                }

                // Items with no row are absent from the result. Add throws if two rows share an
                // ID, so there must be at most one row per item.
                var id = row.GetValue<string>("ID");
                
                result.Add(id, xPropertiesValues);
            }

            return result;
        }
    }
}

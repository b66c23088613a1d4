/*
 * Cacheable id and name of one workflow map, read from the WORKFLOW_MAP table by either its name
 * or its id. The cache key holds the criteria type and value, so lookups by name and by id get
 * separate entries. A value that matches no map throws ItemNotFound.
 */
using System;
using System.Collections;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow
{
	/// <summary>The id and name of a workflow map, cached by its name or id.</summary>
	[Serializable]
	internal class WorkflowMapInfo : ICacheable
	{
		public string Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Key holds the criteria type as well as the value, so "Name"/"X" and "Id"/"X" never share
		/// an entry.
		/// </summary>
		public static ArrayList GetKey(CriteriaType criteriaType, string criteriaValue) => new ArrayList(3) { "GetWorkflowMapInfo", criteriaType, criteriaValue };

		public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Workflow Map"]);

		/// <summary>Refuses a name or id that no workflow map has.</summary>
		public static WorkflowMapInfo GetInstance(CriteriaType criteriaType, string criteriaValue, IErrorLookup errorLookup, IInnovatorDatabase database)
		{
			// Name searches the name column; any other criteria type searches the id column.
			string column = criteriaType == CriteriaType.Name ? "name" : "id";
			// The column name comes from the fixed choice above, and the value is a bound string
			// parameter.
			using var rs = database.ExecuteSelectCommand("SELECT id, name FROM " + database.GetTableName("WORKFLOW_MAP") + " WHERE " + column + "=@value",
				new InnovatorDBCommandParameterCollection { { "@value", InnovatorDataType.String, criteriaValue } });
			if (rs.Eof)
			{
				throw new InnovatorServerException(errorLookup.Lookup("ItemNotFound", "Workflow Map", criteriaValue));
			}

			// Only the first matching row is read.
			return new WorkflowMapInfo { Id = rs.GetValue<string>("id"), Name = rs.GetValue<string>("name") };
		}

		public string[] GetGuidsItemDependsOn() => [Id];
	}
}

/*
 * A cacheable list of a workflow map's activity template ids, read in one query. The cache key and
 * the item type regions tie the cached list to the map and its templates. GetGuidsItemDependsOn
 * names those items, so a change to any of them can invalidate the entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow
{
	/// <summary>The ids of a workflow map's activity templates, in sort order.</summary>
	[Serializable]
	internal class ActivityTemplateList : ICacheable
	{
		public string WorkflowMapId { get; set; }

		public List<string> ActivityTemplateIds { get; } = new List<string>();

		/// <summary>
		/// Key is the fixed tag plus the map id, so each map gets its own entry.
		/// </summary>
		public static ArrayList GetKey(string workflowMapId) => new ArrayList(2) { "GetActivityTemplateList", workflowMapId };

		/// <summary>
		/// Changes to any item of these three types can affect the cached list.
		/// </summary>
		public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["Workflow Map", "Workflow Map Activity", "Activity Template"]);

		public static ActivityTemplateList GetInstance(string workflowMapId, IInnovatorDatabase database)
		{
			var list = new ActivityTemplateList { WorkflowMapId = workflowMapId };
			// Reads the related template ids of the map's activity rows, ordered by sort_order so
			// the list keeps that order.
			using var rs = database.ExecuteSelectCommand("SELECT related_id FROM " + database.GetTableName("WORKFLOW_MAP_ACTIVITY") + " WHERE source_id=@id ORDER BY sort_order",
				new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, workflowMapId } });
			while (!rs.Eof)
			{
				list.ActivityTemplateIds.Add(rs.GetValue<string>("related_id"));
				rs.MoveNext();
			}

			return list;
		}

		/// <summary>
		/// Map id first, then the templates in order; a map M with templates A1 and A2 gives ["M",
		/// "A1", "A2"].
		/// </summary>
		public string[] GetGuidsItemDependsOn() => [WorkflowMapId, .. ActivityTemplateIds];
	}
}

using System;
using System.Collections;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow
{
	/// <summary>
	/// The workflow map an item type instantiates for a new item: its allowed workflow marked
	/// default, else the first by sort order. Value is null when it allows none. A change of any
	/// item type's allowed workflows drops every entry (the region id).
	/// </summary>
	[Serializable]
	internal class DefaultWorkflowInfo : ICacheable
	{
		private const string RegionId = "DefaultWorkflowInfo";

		public string Value { get; set; }

		public static ArrayList GetKey(string itemTypeId) => new ArrayList(2) { "GetDefaultWorkflow", itemTypeId };

		public static CacheItemTypeRegion GetItemTypeDependencies() => new CacheItemTypeRegion(["ItemType", "Allowed Workflow"], RegionId);

		public static DefaultWorkflowInfo GetInstance(string itemTypeId, IInnovatorDatabase database)
		{
			using var rs = database.ExecuteSelectCommand("SELECT related_id FROM " + database.GetTableName("ALLOWED_WORKFLOW")
				+ " WHERE source_id=@id ORDER BY is_default DESC, sort_order",
				new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, itemTypeId } });
			return new DefaultWorkflowInfo { Value = rs.Eof ? null : rs.GetValue<string>("related_id") };
		}

		public string[] GetGuidsItemDependsOn() => Value == null ? [RegionId] : [RegionId, Value];
	}
}

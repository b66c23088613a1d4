/*
 * Reads the related_id of the MEMBER rows whose source is the given identity, leaving out any
 * member whose id is in the security permissions' alias identity list. The NOT IN clause and its
 * parameters are built from the same list in the same order, so @aliasId0 to @aliasIdN-1 in the
 * SQL match the values added to the collection.
 */
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Delegation.Assignments.Identities.DataAccess;

namespace Aras.Server.Workflow.Activities.Delegation.Assignments.Identities.DataAccess
{
	internal sealed class GetIdentityMembershipsDataSetHandler : IActionHandler<GetIdentityMembershipsDataSet, IInnovatorDataSet>
	{
		private readonly IDatabase _db;
		private readonly ISecurityPermissions _secutiryPermissions;
		public GetIdentityMembershipsDataSetHandler(IDatabase db, ISecurityPermissions secutiryPermissions)
		{
			_db = db;
			_secutiryPermissions = secutiryPermissions;
		}
		public IInnovatorDataSet Invoke(GetIdentityMembershipsDataSet action)
		{
			var innDb = _db.InnDatabase;

			// The list is materialized once, so its count and indexes stay the same for both the
			// SQL text and the parameter loop.
			var aliasIds = _secutiryPermissions.GetIsAliasIdentitiesList().ToList();
			// The join to IDENTITY keeps rows only when the source identity row exists. For
			// example, two alias ids give NOT IN (@aliasId0,@aliasId1).
			var strSQL = " SELECT member.related_id " +
				" FROM " + _db.InnDatabase.GetTableName("MEMBER") + " member, " + innDb.GetTableName("IDENTITY") + " ident " +
				" WHERE member.source_id = @id AND ident.id = member.source_id" +
				(aliasIds.Count == 0 ? "" : " AND member.related_id NOT IN (" + string.Join(",", aliasIds.Select((_, i) => "@aliasId" + i)) + ")");

			var cParameters = new InnovatorDBCommandParameterCollection();
			cParameters.Add("@id", InnovatorDataType.Id, action.IdentityId);
			// Each alias identity id goes in its own parameter of the NOT IN list; without any, no
			// member is left out.
			for (int i = 0; i < aliasIds.Count; i++)
			{
				cParameters.Add("@aliasId" + i, InnovatorDataType.Id, aliasIds[i]);
			}

			var rs = innDb.ExecuteSelectCommand(strSQL, cParameters);

			return rs;
		}
	}
}

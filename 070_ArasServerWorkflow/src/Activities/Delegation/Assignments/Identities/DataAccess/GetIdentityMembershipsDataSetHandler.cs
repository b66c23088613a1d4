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

			// The join on IDENTITY keeps only memberships whose source is an existing identity.
			// Only direct members are returned, without walking nested memberships.
			var strSQL = " SELECT member.related_id " +
				" FROM " + _db.InnDatabase.GetTableName("MEMBER") + " member, " + innDb.GetTableName("IDENTITY") + " ident " +
				" WHERE member.source_id = @id AND ident.id = member.source_id" +
				" AND member.related_id NOT IN (@aliasIdList)";

			var cParameters = new InnovatorDBCommandParameterCollection();
			cParameters.Add("@id", InnovatorDataType.Id, action.IdentityId);
			// The alias identity ids are joined by commas into a single string parameter, so NOT
			// IN compares each related_id against that one whole string value.
			cParameters.Add("@aliasIdList", InnovatorDataType.String, string.Join(",", _secutiryPermissions.GetIsAliasIdentitiesList()));

			var rs = innDb.ExecuteSelectCommand(strSQL, cParameters);

			return rs;
		}
	}
}

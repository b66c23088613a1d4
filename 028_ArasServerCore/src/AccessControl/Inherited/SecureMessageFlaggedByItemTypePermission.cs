/*
 * Supplies the secured SQL function for flagged-by rows of secure messages. Each row inherits
 * visibility from its parent message through source_id, checked by the secured SecureMessage
 * function with the caller's @type, which makes that function the only dependency.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class SecureMessageFlaggedByItemTypePermission : ItemTypePermission
    {
        public override string Name { get; } = "SecureMessageFlaggedBy";

        public override string InstanceData { get; } = "SecureMessageFlaggedBy";

        public override IReadOnlyCollection<string> DependsOn { get; } = new List<string>
        {
            "SecureMessage"
        };

        public SecureMessageFlaggedByItemTypePermission(
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties)
            : base(database, cacheItemType, cacheProperties)
        {
        }

        private const string SecuredFunctionBody = @"
SELECT 
	item.*, 
	9 as id_$_permission 
FROM innovator.[SECUREMESSAGEFLAGGEDBY] item
WHERE EXISTS(SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = item.source_id)";

        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist() =>
            new(InstanceData, SecuredFunctionBody);
    }
}

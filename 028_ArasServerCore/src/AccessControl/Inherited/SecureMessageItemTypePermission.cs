/*
 * Supplies the secured SQL function for secure message rows. A message passes at level 9 when the
 * item it refers to, given by item_type_id and item_config_id, is readable through
 * GetLORRELINItem. It must also either have no visibility filter rows or have a filter whose
 * related_id appears in the caller's identity list.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class SecureMessageItemTypePermission : ItemTypePermission
    {
        public override string Name { get; } = "SecureMessage";

        public override string InstanceData { get; } = "SecureMessage";

        public override IReadOnlyCollection<string> DependsOn { get; } = new List<string>
        {
            "LORRELINItems",
            "SecureMessageVisibilityFilter"
        };

        internal SecureMessageItemTypePermission(
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties)
            : base(database, cacheItemType, cacheProperties)
        {
        }

        private const string SecuredFunctionBody = @"
SELECT
	securemessage.*,
	9 as id_$_permission
FROM innovator.[SECUREMESSAGE] securemessage
WHERE EXISTS(
	SELECT id FROM [innovator].[GetLORRELINItem](securemessage.[item_type_id], securemessage.[item_config_id], 'can_get', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
) AND (NOT EXISTS(SELECT TOP 1 id FROM innovator.[SECUREMESSAGEVISIBILITYFILTER] WHERE source_id = securemessage.id) OR EXISTS (SELECT TOP 1 id FROM innovator.[SECUREMESSAGEVISIBILITYFILTER] WHERE source_id = securemessage.id AND CHARINDEX(related_id COLLATE Latin1_General_BIN2, @identity_list) > 0))";

        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist() =>
            new(InstanceData, SecuredFunctionBody);
    }
}

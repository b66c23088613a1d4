/*
 * Supplies the secured SQL function for markup rows on secure messages, and both of its
 * dependencies are queried. A row passes at level 9 only if its holder, given by
 * markup_holder_type_id and markup_holder_config_id, is readable through GetLORRELINItem, and its
 * parent message passes the secured SecureMessage function for @type.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class SecureMessageMarkupItemTypePermission : ItemTypePermission
    {
        public override string Name { get; } = "SecureMessageMarkup";

        public override string InstanceData { get; } = "SecureMessageMarkup";

        public override IReadOnlyCollection<string> DependsOn { get; } = new List<string>
        {
            "LORRELINItems",
            "SecureMessage"
        };

        internal SecureMessageMarkupItemTypePermission(
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties)
            : base(database, cacheItemType, cacheProperties)
        {
        }

        private const string SecuredFunctionBody = @"
SELECT
	securemessagemarkup.*,
	9 as id_$_permission
FROM innovator.[SECUREMESSAGEMARKUP] securemessagemarkup
WHERE EXISTS(
	SELECT id FROM [innovator].[GetLORRELINItem](securemessagemarkup.[markup_holder_type_id], securemessagemarkup.[markup_holder_config_id], 'can_get', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
) AND
EXISTS(
	SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = securemessagemarkup.source_id
)";

        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist() =>
            new(InstanceData, SecuredFunctionBody);
    }
}

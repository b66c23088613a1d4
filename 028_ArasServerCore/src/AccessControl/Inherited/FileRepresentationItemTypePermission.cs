/*
 * Supplies the secured SQL function for representation rows, formatted once into a static string
 * with three system identity ids inserted. A row passes at level 9 in four cases: the identity
 * list holds the first identity; a read or delete check and the second identity is present; a
 * delete check and either the third identity or update rights on a container of the source file;
 * or a read check and discover rights on such a container.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Aras.Server.Core.AccessControl.Inherited
{
    internal sealed class FileRepresentationItemTypePermission : ItemTypePermission
    {
        public override string Name { get; } = "fr_Representation";

        public override string InstanceData { get; } = "fr_Representation";

        public override IReadOnlyCollection<string> DependsOn { get; } = new List<string>
        {
            "FileContainerLocator",
            "FileContainerItems",
        };

        public FileRepresentationItemTypePermission(
            IDatabase database,
            ICacheItemType cacheItemType,
            ICacheProperties cacheProperties)
            : base(database, cacheItemType, cacheProperties)
        {
        }

        private static readonly string SecuredFunctionBody =
            string.Format(CultureInfo.InvariantCulture, @"
SELECT 
	representation.*,
	9 as id_$_permission
FROM innovator.[FR_REPRESENTATION] representation
WHERE (
		-- All allowed
		CHARINDEX('{0}' COLLATE Latin1_General_BIN2, @identity_list) > 0
	) OR (
		@type IN ('can_get', 'can_discover', 'show_permissions_warning', 'can_delete') AND
		CHARINDEX('{1}' COLLATE Latin1_General_BIN2, @identity_list) > 0
	) OR (
		@type = 'can_delete' AND (
			CHARINDEX('{2}' COLLATE Latin1_General_BIN2, @identity_list) > 0 OR
			EXISTS(
				SELECT locator.[ID] FROM [innovator].[FILECONTAINERLOCATOR] locator
				WHERE locator.[FILE_ID] = representation.[SOURCE_ID] AND
				EXISTS(
					SELECT id FROM [innovator].[GetFileContainerItem_ExcludeRepresentationFile](locator.[CONTAINER_TYPE_ID], locator.[CONTAINER_ID], 'can_update', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
				)
			)
		)
	) OR (
		@type IN ('can_get', 'can_discover', 'show_permissions_warning') AND
		EXISTS(
			SELECT locator.[ID] FROM [innovator].[FILECONTAINERLOCATOR] locator
			WHERE locator.[FILE_ID] = representation.[SOURCE_ID] AND
				EXISTS(
					SELECT id FROM [innovator].[GetFileContainerItem_ExcludeRepresentationFile](locator.[CONTAINER_TYPE_ID], locator.[CONTAINER_ID], 'can_discover', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
				)
		)
	)
",
            SysIdentities.FileRepresentationAdmin,
            SysIdentities.FileRepresentationManager,
            SysIdentities.FileAdministrators);
        
        protected override SecuredFunction CreateSecuredFunctionWhenAllDependsOnExist()
            => new(InstanceData, SecuredFunctionBody);
    }
}

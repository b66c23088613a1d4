-- The secured function of each item type above, as the server's access control writes it: the
-- type's rows that the user's identities may access through each item's permission (a type whose
-- functions depend on types not shipped here gets the fallback that needs none). Gets read an item
-- type's rows through it unless the user is Super User.

CREATE FUNCTION [secured].[ITEMTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ITEMTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RELATIONSHIPTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RELATIONSHIPTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MORPHAE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MORPHAE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[HIDE_IN]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[HIDE_IN] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[EXCLUSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[EXCLUSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REVISION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REVISION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[HISTORY_TEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[HISTORY_TEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LIST]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LIST] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VALUE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VALUE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILTER_LIST]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILTER_LIST] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILTER_VALUE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILTER_VALUE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[BODY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[BODY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FIELD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FIELD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORM_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORM_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FIELD_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FIELD_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GRID]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GRID] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GRID_COLUMN]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GRID_COLUMN] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[COLUMN_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[COLUMN_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONFIGURABLE_GRID_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONFIGURABLE_GRID_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VIEW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VIEW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[COMMANDBARITEM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[COMMANDBARITEM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[COMMANDBARSECTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[COMMANDBARSECTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[COMMANDBARSECTIONDEPENDENCY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[COMMANDBARSECTIONDEPENDENCY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PRESENTATIONCOMMAND]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PRESENTATIONCOMMAND] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PRESENTATIONCONFIGURATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PRESENTATIONCONFIGURATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CUICOMMAND]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CUICOMMAND] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LOCATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LOCATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[COMMANDALIAS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[COMMANDALIAS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GLOBALPRESENTATIONCONFIG]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GLOBALPRESENTATIONCONFIG] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ITPRESENTATIONCONFIGURATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ITPRESENTATIONCONFIGURATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PRESENTATIONCOMMANDBARSECTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PRESENTATIONCOMMANDBARSECTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CUI_CONTROL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CUI_CONTROL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SEARCHMODE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SEARCHMODE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SEQUENCE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SEQUENCE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VARIABLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VARIABLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PREFERENCE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PREFERENCE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LOCALE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LOCALE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LANGUAGE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LANGUAGE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XPROPERTYDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XPROPERTYDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ITEMTYPE_XPROPERTYDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ITEMTYPE_XPROPERTYDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XCLASSIFICATIONTREE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XCLASSIFICATIONTREE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XCLASSIFICATIONTREE_ITEMTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XCLASSIFICATIONTREE_ITEMTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XCLASS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XCLASS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XCLASS_XPROPERTYDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XCLASS_XPROPERTYDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[XCLASSIFIABLEITEM_XCLASS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[XCLASSIFIABLEITEM_XCLASS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_CONTENTTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_CONTENTTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_ELEMENTTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_ELEMENTTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_PROPERTYTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_PROPERTYTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_ELEMENTBINDING]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_ELEMENTBINDING] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_PROPERTYBINDING]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_PROPERTYBINDING] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_STYLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_STYLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_CONTENTTYPEVIEW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_CONTENTTYPEVIEW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_ELEMENTALLOWEDPERMISSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_ELEMENTALLOWEDPERMISSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_PROPERTYALLOWEDPERMISSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_PROPERTYALLOWEDPERMISSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_DOCUMENTLIFECYCLESTATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_DOCUMENTLIFECYCLESTATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_COMPUTEDPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_COMPUTEDPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_COMPUTEDPROPERTYDEPENDENCY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_COMPUTEDPROPERTYDEPENDENCY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEWCOLUMN]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEWCOLUMN] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_ADDITIONALPROPERTYTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_ADDITIONALPROPERTYTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEWTREE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEWTREE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEWHEADERROW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEWHEADERROW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEWHEADERROWS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEWHEADERROWS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_TABULARVIEWCOLUMNGROUPS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_TABULARVIEWCOLUMNGROUPS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_CONTENTTYPEEXPORTTOEXCEL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_CONTENTTYPEEXPORTTOEXCEL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_CONTENTTYPEEXPORTREL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_CONTENTTYPEEXPORTREL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CMF_EXPORTTOEXCELVIEWCONFIG]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CMF_EXPORTTOEXCELVIEWCONFIG] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ITEM_ACTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ITEM_ACTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[USER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[USER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[IDENTITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[IDENTITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ALIAS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ALIAS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MEMBER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MEMBER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[TEAM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[TEAM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[TEAM_IDENTITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[TEAM_IDENTITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PERMISSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PERMISSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACCESS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACCESS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ALLOWED_PERMISSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ALLOWED_PERMISSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CAN_ADD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CAN_ADD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVEUSER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVEUSER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[METHOD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[METHOD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[METHODTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[METHODTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SERVER_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SERVER_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CLIENT_EVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CLIENT_EVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ITEMTYPE_LIFE_CYCLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ITEMTYPE_LIFE_CYCLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ALLOWED_WORKFLOW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ALLOWED_WORKFLOW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LIFE_CYCLE_MAP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LIFE_CYCLE_MAP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LIFE_CYCLE_STATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LIFE_CYCLE_STATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LIFE_CYCLE_TRANSITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LIFE_CYCLE_TRANSITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MPO_MASSPROMOTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MPO_MASSPROMOTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MPO_MASSPROMOTIONRECORD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MPO_MASSPROMOTIONRECORD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[STATE_EMAIL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[STATE_EMAIL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[EMAIL_MESSAGE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[EMAIL_MESSAGE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP_ACTIVITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP_ACTIVITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP_PATH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP_PATH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP_PATH_PRE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP_PATH_PRE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP_PATH_POST]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP_PATH_POST] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_MAP_VARIABLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_MAP_VARIABLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_ASSIGNMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_ASSIGNMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_EMAIL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_EMAIL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_METHOD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_METHOD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_TASK]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_TASK] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_TRANSITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_TRANSITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TEMPLATE_VARIABLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TEMPLATE_VARIABLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS_ACTIVITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS_ACTIVITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_ASSIGNMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_ASSIGNMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TASK]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TASK] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TASK_VALUE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TASK_VALUE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_VARIABLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_VARIABLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_VARIABLE_VALUE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_VARIABLE_VALUE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_METHOD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_METHOD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_EMAIL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_EMAIL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY_TRANSITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY_TRANSITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS_PATH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS_PATH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS_VARIABLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS_VARIABLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS_PATH_PRE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS_PATH_PRE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW_PROCESS_PATH_POST]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW_PROCESS_PATH_POST] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[WORKFLOW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[WORKFLOW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY2]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY2] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ACTIVITY2_ASSIGNMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ACTIVITY2_ASSIGNMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VAULT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VAULT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILETYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILETYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LOCATED]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LOCATED] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REPLICATIONRULE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REPLICATIONRULE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REPLICATIONRULEFILETYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REPLICATIONRULEFILETYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REPLICATIONRULETARGETVAULT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REPLICATIONRULETARGETVAULT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REPLICATIONTXN]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REPLICATIONTXN] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[REPLICATIONTXNLOG]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[REPLICATIONTXNLOG] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[READPRIORITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[READPRIORITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILECONTAINERITEMS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILECONTAINERITEMS] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FR_REPRESENTATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FR_REPRESENTATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FR_REPRESENTATIONFILE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FR_REPRESENTATIONFILE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FR_REPRESENTATIONTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FR_REPRESENTATIONTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FR_REPRESENTATIONTYPECHARACTERISTIC]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FR_REPRESENTATIONTYPECHARACTERISTIC] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CJS_JOB]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CJS_JOB] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CJS_SCHEDULED_JOB]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CJS_SCHEDULED_JOB] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONSERVER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONSERVER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERTERTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERTERTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONSERVERCONVERTERTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONSERVERCONVERTERTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONSERVERPRIORITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONSERVERPRIORITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONRULE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONRULE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONTASK]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONTASK] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONTASKEVENTHANDLER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONTASKEVENTHANDLER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONRULEFILETYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONRULEFILETYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONRULEEVENTHANDLER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONRULEEVENTHANDLER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONRULEEVENTTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONRULEEVENTTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONTASKRESULT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONTASKRESULT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONTASKDEPENDENCY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONTASKDEPENDENCY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CONVERSIONTASKHANDLERERROR]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CONVERSIONTASKHANDLERERROR] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_CRAWLER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_CRAWLER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXEDCONFIGURATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXEDCONFIGURATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXEDTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXEDTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXEDCONFIGURATIONTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXEDCONFIGURATIONTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXEDPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXEDPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXEDFILE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXEDFILE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_USERMAPPING]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_USERMAPPING] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[ES_INDEXQUEUE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[ES_INDEXQUEUE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SAVEDSEARCH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SAVEDSEARCH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEVISIBILITYFILTER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SECUREMESSAGEVISIBILITYFILTER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DISCUSSIONDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DISCUSSIONDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DISCUSSIONTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DISCUSSIONTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FEED]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FEED] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FEEDTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FEEDTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILESELECTOR]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILESELECTOR] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILESELECTORTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FILESELECTORTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMSHAREDWITH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMSHAREDWITH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMMUSTVIEWBY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMMUSTVIEWBY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMWANTVIEWBY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMWANTVIEWBY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMITEM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMITEM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMSEARCH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMSEARCH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FORUMMESSAGEGROUP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FORUMMESSAGEGROUP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LORRELIN_PREFERENCES]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LORRELIN_PREFERENCES] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SSVCEMAILDIGESTENTRY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SSVCEMAILDIGESTENTRY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEVIEWTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SECUREMESSAGEVIEWTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[LORRELIN_NOTIFICATION_MESSAGE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[LORRELIN_NOTIFICATION_MESSAGE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CWS_WEBSERVICE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CWS_WEBSERVICE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CWS_ENDPOINTCONFIGURATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CWS_ENDPOINTCONFIGURATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CWS_APIKEY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CWS_APIKEY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[HISTORY_CONTAINER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[HISTORY_CONTAINER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[HISTORY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[HISTORY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MESSAGE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MESSAGE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[EFFS_SCOPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[EFFS_SCOPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PART]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PART] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

-- LORRELINItems (a poly item type whose one source is Part): its secured function, the union of its
-- sources', and GetLORRELINItem, the config id of its source's item that the user may access, which the
-- secured functions of SecureMessage and SecureMessageMarkup read; the server makes both anew when its
-- Morphae change.
CREATE FUNCTION [secured].[SSVCITEMS]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT [secured].[PART].[classification] AS [classification], [secured].[PART].[config_id] AS [config_id], [secured].[PART].[created_by_id] AS [created_by_id], [secured].[PART].[created_on] AS [created_on], [secured].[PART].[css] AS [css], [secured].[PART].[current_state] AS [current_state], [secured].[PART].[effective_date] AS [effective_date], [secured].[PART].[generation] AS [generation], [secured].[PART].[id] AS [id], [secured].[PART].[is_current] AS [is_current], [secured].[PART].[is_released] AS [is_released], [secured].[PART].[keyed_name] AS [keyed_name], [secured].[PART].[locked_by_id] AS [locked_by_id], [secured].[PART].[major_rev] AS [major_rev], [secured].[PART].[managed_by_id] AS [managed_by_id], [secured].[PART].[minor_rev] AS [minor_rev], [secured].[PART].[modified_by_id] AS [modified_by_id], [secured].[PART].[modified_on] AS [modified_on], [secured].[PART].[new_version] AS [new_version], [secured].[PART].[not_lockable] AS [not_lockable], [secured].[PART].[owned_by_id] AS [owned_by_id], [secured].[PART].[permission_id] AS [permission_id], [secured].[PART].[release_date] AS [release_date], [secured].[PART].[state] AS [state], [secured].[PART].[superseded_date] AS [superseded_date], [secured].[PART].[team_id] AS [team_id], COALESCE ('0F6DEEDFCD199E4935060C92FE7AE12C', NULL) AS ITEMTYPE,[secured].[PART].id_$_permission AS id_$_permission FROM [secured].[PART](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs)
)
GO

CREATE FUNCTION [innovator].GetLORRELINItem
(
	@perm_type_id char(32),
	@item_id char(32),
	@perm_type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id char(32),
	@cur_user_id CHAR(32),
	@env_attrs XML)
RETURNS @IDS TABLE(ID CHAR(32) COLLATE database_default PRIMARY KEY)
AS
BEGIN
	IF @perm_type_id = '0F6DEEDFCD199E4935060C92FE7AE12C'
		INSERT INTO @IDS
		SELECT TOP 1 CONFIG_ID FROM [secured].[PART](@perm_type, @identity_list, @identity_list_id, @cur_user_id, NULL, @env_attrs)
		WHERE CONFIG_ID = @item_id

	RETURN
END
GO

CREATE FUNCTION [secured].[DOCUMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DOCUMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PART_BOM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PART_BOM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DOCUMENT_EFFECTIVITY_EXPRESSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DOCUMENT_EFFECTIVITY_EXPRESSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PART_DOCUMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PART_DOCUMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PROJECT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PROJECT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA_ITEM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA_ITEM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA_FUNCTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA_FUNCTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA_DFMEA_ITEM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA_DFMEA_ITEM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA_ITEM_DFMEA_FUNCTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA_ITEM_DFMEA_FUNCTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DFMEA_FUNCTION_CHARACTERISTIC]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DFMEA_FUNCTION_CHARACTERISTIC] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PROCESS_PLANNER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PROCESS_PLANNER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[PROCESS_PLANNER_MPP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[PROCESS_PLANNER_MPP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MPROCESS_PLANNER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MPROCESS_PLANNER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MPROCESS_PLANNER_OPERATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MPROCESS_PLANNER_OPERATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[OPERATION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[OPERATION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[OPERATION_CHARACTERISTIC]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[OPERATION_CHARACTERISTIC] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[OPERATION_CHAR_FAILURE_MODE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[OPERATION_CHAR_FAILURE_MODE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_FAILURE_MODE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_FAILURE_MODE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_CAUSE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_CAUSE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_CONTROL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_CONTROL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_ACTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_ACTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[CHAR_FMEA_FAILURE_MODE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[CHAR_FMEA_FAILURE_MODE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_FAILURE_MODE_FMEA_CAUSE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_FAILURE_MODE_FMEA_CAUSE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_CAUSE_FMEA_CONTROL]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_CAUSE_FMEA_CONTROL] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FMEA_CONTROL_FMEA_ACTION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FMEA_CONTROL_FMEA_ACTION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DR_RELATIONSHIPFAMILY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DR_RELATIONSHIPFAMILY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DR_RELATIONSHIP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DR_RELATIONSHIP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DR_FAMILYELEMENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DR_FAMILYELEMENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[UNIDR_RELATIONSHIP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[UNIDR_RELATIONSHIP] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DAC_DOMAINDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DAC_DOMAINDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DAC_SUBDOMAINPOLICY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DAC_SUBDOMAINPOLICY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DAC_SUBDOMAINPERMCOMPILED]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DAC_SUBDOMAINPERMCOMPILED] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[DAC_SUBDOMAINPERMISSION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[DAC_SUBDOMAINPERMISSION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MP_MACPOLICY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MP_MACPOLICY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MP_MACPOLICYCONTROLLEDTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MP_MACPOLICYCONTROLLEDTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MP_MACPOLICYEXEMPTIDENTITY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MP_MACPOLICYEXEMPTIDENTITY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MP_MACCONDITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MP_MACCONDITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[AC_POLICYACCESSITEMATTRIBUTE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[AC_POLICYACCESSITEMATTRIBUTE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[AC_POLICYACCESSATTRDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[AC_POLICYACCESSATTRDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[MP_POLICYACCESSENVATTRIBUTE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[MP_POLICYACCESSENVATTRIBUTE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FAVORITE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FAVORITE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FAVORITEMUSTVIEWBY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[FAVORITEMUSTVIEWBY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VIEWER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VIEWER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[VIEW_WITH]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[VIEW_WITH] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[UVP_USERVISIBILITYRULE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[UVP_USERVISIBILITYRULE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SYSTEMEVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SYSTEMEVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SYSTEMEVENTHANDLER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[SYSTEMEVENTHANDLER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[FILE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	
SELECT item.*, gdp.id_$_permission
FROM [innovator].[FILE] item
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(@type, item.PERMISSION_ID, item.created_by_id, item.managed_by_id, item.owned_by_id, item.team_id, @identity_list, @identity_list_id, @cur_user_id, /*Creator*/ '8FE5430B42014D94AE83246F299D9CC4', /*Manager*/ '9200A800443E4A5AAA80D0BCE5760307', /*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) gdp
WHERE gdp.id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(

SELECT
	securemessage.*,
	9 as id_$_permission
FROM innovator.[SECUREMESSAGE] securemessage
WHERE EXISTS(
	SELECT id FROM [innovator].[GetLORRELINItem](securemessage.[item_type_id], securemessage.[item_config_id], 'can_get', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
) AND (NOT EXISTS(SELECT TOP 1 id FROM innovator.[SECUREMESSAGEVISIBILITYFILTER] WHERE source_id = securemessage.id) OR EXISTS (SELECT TOP 1 id FROM innovator.[SECUREMESSAGEVISIBILITYFILTER] WHERE source_id = securemessage.id AND CHARINDEX(related_id COLLATE Latin1_General_BIN2, @identity_list) > 0))
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEFLAGGEDBY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	
SELECT 
	item.*, 
	9 as id_$_permission 
FROM innovator.[SECUREMESSAGEFLAGGEDBY] item
WHERE EXISTS(SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = item.source_id)
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEAUDIO]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	
SELECT 
	item.*, 
	9 as id_$_permission 
FROM innovator.[SECUREMESSAGEAUDIO] item
WHERE EXISTS(SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = item.source_id)
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEVIDEO]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	
SELECT 
	item.*, 
	9 as id_$_permission 
FROM innovator.[SECUREMESSAGEVIDEO] item
WHERE EXISTS(SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = item.source_id)
)
GO

CREATE FUNCTION [secured].[SECUREMESSAGEMARKUP]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(

SELECT
	securemessagemarkup.*,
	9 as id_$_permission
FROM innovator.[SECUREMESSAGEMARKUP] securemessagemarkup
WHERE EXISTS(
	SELECT id FROM [innovator].[GetLORRELINItem](securemessagemarkup.[markup_holder_type_id], securemessagemarkup.[markup_holder_config_id], 'can_get', @identity_list, @identity_list_id, @cur_user_id, @env_attrs)
) AND
EXISTS(
	SELECT id FROM secured.[SECUREMESSAGE](@type, @identity_list, @identity_list_id, @cur_user_id, @perms_having_can_get, @env_attrs) WHERE id = securemessagemarkup.source_id
)
)
GO

CREATE FUNCTION [secured].[QRY_QUERYDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYITEM]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYITEM] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYITEMSELECTPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYITEMSELECTPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYITEMSORTPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYITEMSORTPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYREFERENCE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYREFERENCE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYPARAMETER]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYPARAMETER] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[QRY_QUERYDEFINITIONEVENT]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[QRY_QUERYDEFINITIONEVENT] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_TREEGRIDVIEW]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_TREEGRIDVIEW] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_COLUMNDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_COLUMNDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_COLUMNMAPPING]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_COLUMNMAPPING] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_TREEROWDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_TREEROWDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_TREEROWREFERENCE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_TREEROWREFERENCE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_LOCALSTYLE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_LOCALSTYLE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[RB_LOCALSTYLEDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[RB_LOCALSTYLEDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_GRAPHVIEWDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_GRAPHVIEWDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_NODETYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_NODETYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_CONNECTORTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_CONNECTORTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_NODEVIEWDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_NODEVIEWDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_CONNECTORVIEWDEFINITION]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_CONNECTORVIEWDEFINITION] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_VIEWCARD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_VIEWCARD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_SYSTEMDEFAULTCARD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_SYSTEMDEFAULTCARD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_GRAPHVIEWITEMTYPE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_GRAPHVIEWITEMTYPE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_GRAPHVIEWNODE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_GRAPHVIEWNODE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_GRAPHVIEWCONNECTOR]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_GRAPHVIEWCONNECTOR] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_GVDEFAULTCARD]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_GVDEFAULTCARD] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_NODETYPEPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_NODETYPEPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_CONNECTORTYPEPROPERTY]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_CONNECTORTYPEPROPERTY] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_NODEVIEWTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_NODEVIEWTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

CREATE FUNCTION [secured].[GN_CONNECTORVIEWTEMPLATE]
(
	@type VARCHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@perms_having_can_get NVARCHAR(MAX),
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT item.*, [permission_value].[id_$_permission] AS id_$_permission
FROM [innovator].[GN_CONNECTORVIEWTEMPLATE] AS item
/* Role-based access control */
CROSS APPLY (
	SELECT id_$_permission = CASE
		WHEN CHARINDEX(item.PERMISSION_ID COLLATE Latin1_General_BIN2, @perms_having_can_get) > 0 THEN 9
		ELSE (SELECT p FROM innovator.EvaluatePermissions(
			@type,
			item.PERMISSION_ID,
			item.created_by_id,
			item.managed_by_id,
			item.owned_by_id,
			item.team_id,
			@identity_list,
			@identity_list_id,
			@cur_user_id,
			/*Creator*/ '8FE5430B42014D94AE83246F299D9CC4',
			/*Manager*/ '9200A800443E4A5AAA80D0BCE5760307',
			/*Owner*/ '538B300BB2A347F396C436E9EEE1976C'))
	END
) rbac


CROSS APPLY (SELECT id_$_permission = rbac.id_$_permission) permission_value
WHERE [permission_value].id_$_permission > 0
)
GO

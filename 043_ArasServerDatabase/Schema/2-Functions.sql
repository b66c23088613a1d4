-- The functions, procedures and types the server's code calls and creates nowhere itself.

-- The ids of a comma-separated list, one row each.
CREATE FUNCTION [innovator].[GenerateTableOfIDs]
(
	@idlist VARCHAR(MAX)
)
RETURNS TABLE
AS
RETURN
(
	SELECT CAST(LTRIM(RTRIM(value)) AS CHAR(32)) AS id FROM STRING_SPLIT(@idlist, ',')
)
GO

-- The access an item's permission gives for one kind of access (can_get, can_discover,
-- can_update, can_delete, can_change_access, show_permissions_warning): 9 when granted, 1 when
-- only discovery is granted to a get or discover request, else 0. An Access row counts when its
-- identity is in the user's identity list, is Creator and the user created the item, is Manager
-- or Owner and the item's manager or owner is in the list, or is a role of the item's team that
-- an identity of the list holds.
CREATE FUNCTION [innovator].[EvaluatePermissions]
(
	@perm_type VARCHAR(32),
	@permission_id CHAR(32),
	@created_by_id CHAR(32),
	@managed_by_id CHAR(32),
	@owned_by_id CHAR(32),
	@team_id CHAR(32),
	@identity_list VARCHAR(MAX),
	@identity_list_id CHAR(32),
	@cur_user_id CHAR(32),
	@creator_id CHAR(32),
	@manager_id CHAR(32),
	@owner_id CHAR(32)
)
RETURNS TABLE
AS
RETURN
(
	SELECT ISNULL(MAX(CASE
		WHEN @perm_type IN ('can_get', 'can_discover') AND a.[CAN_GET] = '1' THEN 9
		WHEN @perm_type IN ('can_get', 'can_discover') AND a.[CAN_DISCOVER] = '1' THEN 1
		WHEN @perm_type = 'can_update' AND a.[CAN_UPDATE] = '1' THEN 9
		WHEN @perm_type = 'can_delete' AND a.[CAN_DELETE] = '1' THEN 9
		WHEN @perm_type = 'can_change_access' AND a.[CAN_CHANGE_ACCESS] = '1' THEN 9
		WHEN @perm_type = 'show_permissions_warning' AND a.[SHOW_PERMISSIONS_WARNING] = '1' THEN 9
		ELSE 0 END), 0) AS p
	FROM [innovator].[ACCESS] a
	WHERE a.[SOURCE_ID] = @permission_id
		AND (CHARINDEX(a.[RELATED_ID], @identity_list) > 0
			OR (a.[RELATED_ID] = @creator_id AND @created_by_id = @cur_user_id)
			OR (a.[RELATED_ID] = @manager_id AND CHARINDEX(@managed_by_id, @identity_list) > 0)
			OR (a.[RELATED_ID] = @owner_id AND CHARINDEX(@owned_by_id, @identity_list) > 0)
			OR EXISTS (SELECT 1 FROM [innovator].[TEAM_IDENTITY] t
				WHERE t.[SOURCE_ID] = @team_id AND t.[TEAM_ROLE] = a.[RELATED_ID] AND CHARINDEX(t.[RELATED_ID], @identity_list) > 0))
)
GO

-- A UTC date in a time zone named as Windows names it.
CREATE FUNCTION [innovator].[ConvertToLocal_Table]
(
	@date DATETIME,
	@tz_name NVARCHAR(128)
)
RETURNS TABLE
AS
RETURN
(
	SELECT CAST((@date AT TIME ZONE 'UTC') AT TIME ZONE @tz_name AS DATETIME) AS VALUE
)
GO

-- The environment attributes of a request; the server rewrites it (ALTER) once policies use any.
CREATE FUNCTION [innovator].[ParseEnvironmentAttributes]
(
	@env_attrs XML
)
RETURNS TABLE
AS
RETURN
(
	SELECT 1 AS [1] WHERE 1 = 0
)
GO

-- A row when the user may log on and the hashed password (or e-signature) is the stored one; only
-- a caller that knows the server's protection token gets an answer.
CREATE PROCEDURE [innovator].[ValidateUserByUserIdAndHashedPassword]
	@accessToken CHAR(32),
	@logonEnabled CHAR(1),
	@userId CHAR(32),
	@hashedPassword NVARCHAR(64)
AS
BEGIN
	SELECT [ID] FROM [innovator].[USER]
	WHERE [ID] = @userId AND [LOGON_ENABLED] = @logonEnabled AND [PASSWORD] = @hashedPassword
		AND ISNULL(@accessToken, '') = [protected].[getProtectionToken]()
END
GO

CREATE PROCEDURE [innovator].[ValidateUserByUserIdAndHashedESignature]
	@accessToken CHAR(32),
	@logonEnabled CHAR(1),
	@userId CHAR(32),
	@hashedESignature NVARCHAR(64)
AS
BEGIN
	SELECT [ID] FROM [innovator].[USER]
	WHERE [ID] = @userId AND [LOGON_ENABLED] = @logonEnabled AND [ESIGNATURE] = @hashedESignature
		AND ISNULL(@accessToken, '') = [protected].[getProtectionToken]()
END
GO

-- Pairs of ids sent as one table-valued parameter.
CREATE TYPE [innovator].[IdPairTableType] AS TABLE
(
	[ID1] CHAR(32) NOT NULL,
	[ID2] CHAR(32) NOT NULL
)
GO

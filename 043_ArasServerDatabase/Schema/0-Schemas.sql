-- The server's database: run the scripts of this folder in the order of their names, then those
-- that join them (052's ScheduledJobs.sql, 067's FileDownloadToken.sql), against an empty database
-- whose default collation ignores case. The server's login uses innovator as its default schema.
CREATE SCHEMA [innovator];
GO
CREATE SCHEMA [application];
GO
CREATE SCHEMA [tz];
GO
CREATE SCHEMA [secured];
GO
CREATE SCHEMA [tokenprotected];
GO
CREATE SCHEMA [protected];
GO

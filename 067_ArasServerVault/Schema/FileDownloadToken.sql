-- File download tokens that the AuthenticationBroker web service issues: one row per token, kept
-- until it is promoted (used up) or, once expired, refused.
CREATE TABLE innovator.FILE_DOWNLOAD_TOKEN (
    TOKEN CHAR(32) NOT NULL PRIMARY KEY,
    FILE_ID CHAR(32) NOT NULL,
    USER_ID CHAR(32) NOT NULL,
    EXPIRES_ON DATETIME NOT NULL
);

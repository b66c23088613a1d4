-- The schedule table: one row per scheduled job that has a run to come, holding that run's UTC
-- day (yyyyMMdd) and time (HHmmss); cjs_GetScheduledJobsToExecute answers the rows that are due.
CREATE TABLE application.SCHEDULED_JOBS (
    JOB_ID CHAR(32) NOT NULL,
    EXECUTE_ON_DAY INT NOT NULL,
    EXECUTE_ON_TIME INT NOT NULL
);

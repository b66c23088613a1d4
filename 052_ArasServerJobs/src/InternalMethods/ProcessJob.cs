/*
 * Runs one firing of a scheduled job and then sets up its next firing. Main reads scheduled_job_id
 * from the request, and ProcessScheduledJobMain loads the scheduled job item and promotes it to
 * Activated if it is still Inactive. It then creates a job item under the Administrators identity.
 * It reads the last execution time from the scheduled-jobs table and deletes that row, then asks
 * cjs_CalculateNextExecutionTime for the next time. A non-empty answer is inserted as the new row;
 * an empty one deactivates the scheduled job. Each server call goes through ApplyItem, so an error
 * item throws and the remaining steps do not run.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;
using Aras.Server.Jobs.ScheduledJobPromotion;
using Aras.Server.Jobs.ScheduleTable;
using System;
using System.Globalization;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class ProcessJob : IInternalMethod
    {
        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;

        private readonly IActionProcessor _actionProcessor;

        private readonly ISecurityPermissions _securityPermissions;

        public ProcessJob(
            IServerConnection serverConnection,
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor,
            ISecurityPermissions securityPermissions)
        {
            _innovator = new(serverConnection);
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;

            _securityPermissions = securityPermissions;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string scheduledJobId = AmlXml.GetItemProperty(itemNode, "scheduled_job_id");

            ProcessScheduledJobMain(scheduledJobId);
        }

        private void ProcessScheduledJobMain(string scheduled_job_id)
        {
            if (string.IsNullOrEmpty(scheduled_job_id))
            {
                // An empty id is refused here as well as null, with the same
                // ArgumentNullException.
                throw new ArgumentNullException(nameof(scheduled_job_id));
            }

            // The returned item carries only the properties named in the select of
            // GetScheduledJobInfo; any property read below must be listed there.
            Item scheduledJobItem = GetScheduledJobInfo(scheduled_job_id);

            // The state is compared exactly and case-sensitively, so only "Inactive" is promoted
            // before the job item is created.
            if (scheduledJobItem.getProperty("state") == "Inactive")
            {
                _actionProcessor.Process(
                    new PromoteScheduledJobItem(
                        scheduledJobItem.getID(),
                        "Activated"));
            }
            string runAsUser = scheduledJobItem.getProperty("run_as_user");
            string parameters = scheduledJobItem.getProperty("parameters");
            // Only job creation runs with the Administrators identity; the grant is scoped to this
            // using block, so the schedule-table steps below run without it.
            using (_securityPermissions.GrantIdentity(SysIdentities.Administrators))
            {
                // The scheduled job id is passed as the template of the new job, and run_as_user
                // becomes its user.
                CreateJobItem(runAsUser, scheduled_job_id, parameters);
            }

            // This must run before the delete below, because the time is read from the very row
            // that the delete removes. It is null when no row exists.
            DateTime? executionTimeFromScheduledJobTable = GetExecutionTimeFromScheduledJobsTable(scheduled_job_id);

            _actionProcessor.Process(
                new DeleteRowFromScheduledJobsTable(scheduled_job_id));

            string timezone = scheduledJobItem.getProperty("timezone");
            string classification = scheduledJobItem.getProperty("classification");
            string endScheduleOn = scheduledJobItem.getProperty("end_schedule_on");
            string scheduleEvery = scheduledJobItem.getProperty("schedule_every");
            string weeklyDaysOfWeek = scheduledJobItem.getProperty("weekly_days_of_week");
            string monthlyOnDayNumber = scheduledJobItem.getProperty("monthly_on_day_number");
            string monthlyRelativeDayOfMonth = scheduledJobItem.getProperty("monthly_relative_day_of_month");
            string monthlyRelativeDayOfWeek = scheduledJobItem.getProperty("monthly_relative_day_of_week");
            string startScheduleOn = scheduledJobItem.getProperty("start_schedule_on");

            // It stays empty when there was no row, and that empty value is what the calculation
            // receives as last_executed_on.
            string lastExecutedOn = string.Empty;

            if (executionTimeFromScheduledJobTable.HasValue)
                lastExecutedOn = DateTimeFormatter.ConvertDateTimeFromUtcWithTimezone(executionTimeFromScheduledJobTable.Value, timezone).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            Item calculationResult = CalculateNextExecutionTime(
                scheduled_job_id,
                timezone,
                startScheduleOn,
                lastExecutedOn,
                classification,
                endScheduleOn,
                scheduleEvery,
                weeklyDaysOfWeek,
                monthlyOnDayNumber,
                monthlyRelativeDayOfMonth,
                monthlyRelativeDayOfWeek);

            // A non-empty result means another firing exists, and its whole dom is handed to the
            // insert. An empty result means the schedule has run out, so the job is deactivated
            // and keeps no row.
            if (!string.IsNullOrEmpty(calculationResult.getResult()))
            {
                _actionProcessor.Process(
                    new InsertToScheduledJobsTable(calculationResult.dom));
            }
            else
            {
                _actionProcessor.Process(
                    new PromoteScheduledJobItem(
                        scheduledJobItem.getID(),
                        "Deactivated"));
            }
        }

        private Item GetScheduledJobInfo(string id)
        {
            Item scheduledJob = _innovator.newItem("cjs_Scheduled Job", "get");
            scheduledJob.setID(id);
            // Field names are comma-separated, with and without spaces; each one read in
            // ProcessScheduledJobMain comes from this list.
            scheduledJob.setAttribute("select", "parameters, run_as_user, start_schedule_on, end_schedule_on, timezone, state, classification,schedule_every,weekly_days_of_week,monthly_on_day_number,monthly_relative_day_of_month, monthly_relative_day_of_week");
            return ApplyItem(scheduledJob);
        }

        private void CreateJobItem(string userId, string templateId, string parameters)
        {
            Item createJob = _innovator.newItem("Method", "cjs_CreateJob");
            createJob.setProperty("parameters", parameters);
            createJob.setProperty("user_id", userId);
            createJob.setProperty("template", templateId);
            ApplyItem(createJob);
        }

        private DateTime? GetExecutionTimeFromScheduledJobsTable(string jobId)
        {
            ScheduledJobDbModel job = _actionProcessor.Process(new GetScheduledJobFromTable(jobId));
            if (job is null)
            {
                return null;
            }

            // Both integers are zero-padded to fixed widths, 8 digits for the day and 6 for the
            // time. For example, a time of 93000 becomes "093000", so the parser always receives
            // full-width strings.
            string day = job.ExecuteOnDay.ToString("D8", CultureInfo.InvariantCulture);
            string time = job.ExecuteOnTime.ToString("D6", CultureInfo.InvariantCulture);

            return ScheduledJobsHelpers.DateTimeFormatter.GetDateTimeFromIntegerDateTime(day, time);
        }

        private Item CalculateNextExecutionTime(string jobId, string timezone, string startScheduleOn, string lastExecutedOn,
            string classification, string endScheduleOn, string scheduleEvery, string weeklyDaysOfWeek,
            string monthlyOnDayNumber, string monthlyRelativeDayOfMonth, string monthlyRelativeDayOfWeek)
        {
            Item calculateNextExecutionTime = _innovator.newItem("Method", "cjs_CalculateNextExecutionTime");
            // Setting the job id ties the calculated result to this scheduled job, so the row
            // inserted from its dom belongs to it.
            calculateNextExecutionTime.setProperty("id", jobId);
            calculateNextExecutionTime.setProperty("timezone", timezone);
            calculateNextExecutionTime.setProperty("start_schedule_on", startScheduleOn);
            calculateNextExecutionTime.setProperty("last_executed_on", lastExecutedOn);
            calculateNextExecutionTime.setProperty("classification", classification);
            calculateNextExecutionTime.setProperty("end_schedule_on", endScheduleOn);
            calculateNextExecutionTime.setProperty("schedule_every", scheduleEvery);
            calculateNextExecutionTime.setProperty("weekly_days_of_week", weeklyDaysOfWeek);
            calculateNextExecutionTime.setProperty("monthly_on_day_number", monthlyOnDayNumber);
            calculateNextExecutionTime.setProperty("monthly_relative_day_of_month", monthlyRelativeDayOfMonth);
            calculateNextExecutionTime.setProperty("monthly_relative_day_of_week", monthlyRelativeDayOfWeek);
            return ApplyItem(calculateNextExecutionTime);
        }

        /// <summary>
        /// ApplyItem sends the item and turns an error result into an InnovatorServerException
        /// carrying the server's error string; a successful result is returned unchanged.
        /// </summary>
        private static Item ApplyItem(Item item)
        {
            Item result = item.apply();
            if (result.isError())
            {
                throw new InnovatorServerException(result.getErrorString());
            }
            return result;
        }
    }
}

/*
 * Runs a queued job once, on behalf of the user it was created for. Main reads job_id, and
 * RunJobMain reads the row straight from CJS_JOB. It checks that the status is awaiting and that
 * the caller's user id matches the job's user, then claims the job in a separate transaction. It
 * then looks up the job's method, builds the method's input from the stored JSON parameters, and
 * executes it. The job ends as success or failed, with the output XML or the exception text. Every
 * status change goes through EditJobItem under the JobManager identity.
 */
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Jobs.ScheduledJobQueue.Models;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods
{
    internal partial class RunJob : IInternalMethod
    {
        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;
        private readonly IDatabase _database;
        /// <summary>
        /// The transaction manager is used only for the claim, so the claim can commit on its own,
        /// apart from the method's work.
        /// </summary>
        private readonly ITransactionManager _transactionManager;
        private readonly IMethodEvaluator _methodEvaluator;
        private readonly ICacheMethod _cacheMethod;

        private readonly ISecurityPermissions _securityPermissions;

        public RunJob(IServerConnection serverConnection,
            IErrorLookup errorLookup,
            IDatabase database,
            ITransactionManager transactionManager,
            IMethodEvaluator methodEvaluator,
            ICacheMethod cacheMethod,
            ISecurityPermissions securityPermissions)
        {
            _innovator = new(serverConnection);
            _errorLookup = errorLookup;
            _database = database;
            _transactionManager = transactionManager;
            _methodEvaluator = methodEvaluator;
            _cacheMethod = cacheMethod;

            _securityPermissions = securityPermissions;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            string jobId = AmlXml.GetItemProperty(itemNode, "job_id");

            RunJobMain(jobId);
        }

        private void RunJobMain(string job_id)
        {
            if (string.IsNullOrEmpty(job_id))
            {
                // An empty id is refused as well as null.
                throw new ArgumentNullException(nameof(job_id));
            }

            JobItem jobItem = GetJobItem(job_id);
            // Any status other than "awaiting" (case-insensitive) is refused; a run that passes here
            // at the same time as another is refused when it claims the job.
            if (!IsJobInAwaitingStatus(jobItem.Status))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("JobAlreadyStarted", jobItem.Id));
            }

            string currentUserId = _innovator.getUserID();
            // User ids are compared without regard to case, so only the job's own user may run it.
            if (!IsAllowedToCurrentUserExecuteJob(currentUserId, jobItem.UserId))
            {
                throw new InnovatorServerException(_errorLookup.Lookup("UserHasNoPermissionsToRunJob", currentUserId, jobItem.Id));
            }

            // The claim sits outside the try, so a refused claim propagates to the caller and is
            // not written to the job as failed; the run that won keeps its status.
            SetJobItemInProgressInSeparateTransaction(jobItem);

            try
            {
                CacheMethodInfo info = _cacheMethod.GetMethodInfo(GetMethodId(jobItem));
                XmlDocument methodInDom = CreateInDomForMethod(jobItem);
                XmlDocument methodOutDom = BaseXml.CreateNewXMLDocument();

                // The method runs with default event data and a null last argument.
                _methodEvaluator.ExecuteMethod(info, methodInDom, methodOutDom, default(EventSpecificData), null);
                // Any SOAP fault in the output marks the job failed; in either case the full
                // output XML is stored as the result message.
                if (Soap.HasAnyFault(methodOutDom))
                {
                    SetJobItemFailed(jobItem, methodOutDom.OuterXml);
                }
                else
                {
                    SetJobItemSuccess(jobItem, methodOutDom.OuterXml);
                }
            }
            catch (Exception e)
            {
                // Any exception from the method lookup, input building or execution is stored as
                // its full text, with the stack trace included. If writing the failed status
                // throws in turn, that exception reaches the caller.
                SetJobItemFailed(jobItem, e.ToString());
            }
        }

        /// <summary>
        /// Claims the job: only the first run still finds it "awaiting" here; any other is refused.
        /// The start time is set only here; finished_on is set only on success.
        /// </summary>
        private void SetJobItemInProgressInSeparateTransaction(JobItem jobItem)
        {
            _transactionManager.ExecuteInSeparateTransaction(database =>
            {
                // The status condition in the WHERE clause makes the check and the update one
                // statement, so two concurrent runs cannot both move the job from awaiting.
                string sql = "UPDATE innovator.[CJS_JOB] SET status=@status WHERE id=@id AND status=@awaiting";
                InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
                parameters.Add("@status", InnovatorDataType.String, "in_progress");
                parameters.Add("@id", InnovatorDataType.String, jobItem.Id);
                parameters.Add("@awaiting", InnovatorDataType.String, "awaiting");
                // Zero affected rows means the job is missing or no longer awaiting, for example
                // because another run claimed it first.
                if (database.ExecuteSQL(sql, parameters) == 0)
                {
                    throw new InnovatorServerException(_errorLookup.Lookup("JobAlreadyStarted", jobItem.Id));
                }

                // This runs inside the same separate transaction, right after the row was claimed,
                // and stamps started_on through an item edit.
                EditJobItem(jobItem.Id, "in_progress", true);
            });
        }

        private void SetJobItemFailed(JobItem jobItem, string resultMessage)
        {
            EditJobItem(jobItem.Id, "failed", false, false, resultMessage);
        }

        private void SetJobItemSuccess(JobItem jobItem, string resultMessage)
        {
            EditJobItem(jobItem.Id, "success", false, true, resultMessage);
        }

        private JobItem GetJobItem(string jobId)
        {
            // The READCOMMITTEDLOCK hint reads only committed data. Only the first row is used,
            // and no row at all ends in JobItemIsNotFound.
            string sql = "SELECT user_id, parameters, status FROM innovator.[CJS_JOB] WITH (READCOMMITTEDLOCK) WHERE id=@id";
            InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@id", InnovatorDataType.String, jobId);
            var innovatorDataSet = _database.InnDatabase.ExecuteSelectCommand(sql, parameters);
            foreach (var row in innovatorDataSet.Enumerate())
            {
                var userId = (string)row["user_id"];
                var parametersJson = (string)row["parameters"];
                var status = (string)row["status"];

                return new JobItem(jobId, userId, parametersJson, status);
            }

            throw new InnovatorServerException(_errorLookup.Lookup("JobItemIsNotFound", jobId));
        }

        private static bool IsAllowedToCurrentUserExecuteJob(string currentUserId, string userId)
        {
            return string.Equals(userId, currentUserId, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsJobInAwaitingStatus(string status)
        {
            return string.Equals("awaiting", status, StringComparison.OrdinalIgnoreCase);
        }

        private void EditJobItem(string id, string status, bool setStartedOn = false, bool setFinishedOn = false, string resultMessage = null)
        {
            // The using declaration holds the JobManager grant until the method returns, so the
            // apply below runs under it.
            using var grantor = _securityPermissions.GrantIdentity(SystemIdentities.JobManager);

            Item editJobItem = _innovator.newItem("cjs_Job", "edit");
            editJobItem.setID(id);
            editJobItem.setProperty("status", status);
            if (setStartedOn)
            {
                // "__now()" lets the server fill in its own current time instead of a client-built
                // timestamp.
                editJobItem.setProperty("started_on", "__now()");
            }
            if (setFinishedOn)
            {
                editJobItem.setProperty("finished_on", "__now()");
            }
            // A null message leaves result_message untouched, while an empty string is still
            // written.
            if (resultMessage != null)
            {
                editJobItem.setProperty("result_message", resultMessage);
            }

            editJobItem = editJobItem.apply();
            if (editJobItem.isError())
            {
                throw new InnovatorServerException(editJobItem.ToString());
            }
        }

        private static XmlDocument CreateInDomForMethod(JobItem jobItem)
        {
            // JSON parameters are turned into XML under a "root" element, and the children of that
            // element are copied into the Item after job_id. For example, {"a":"1"} becomes
            // <Item><job_id>…</job_id><a>1</a></Item>. Empty parameters give just job_id.
            XmlDocument xmlNodes = string.IsNullOrEmpty(jobItem.Parameters) ? null : JsonConvert.DeserializeXmlNode(jobItem.Parameters, "root");
            return BaseXml.CreateNewXMLDocument($"<Item><job_id>{jobItem.Id}</job_id>{xmlNodes?.FirstChild?.InnerXml}</Item>");
        }
    }
}

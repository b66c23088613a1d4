/*
 * Finds the method id named by the scheduled job that a job was created from, and throws the
 * JobItemIsNotFound error when the job or its template has no row.
 */
using Aras.Server.Core;
using Aras.Server.Jobs.ScheduledJobQueue.Models;

namespace Aras.Server.Jobs.InternalMethods
{
    internal partial class RunJob
    {
        /// <summary>
        /// The method that the job's template, the scheduled job it was created from, names.
        /// </summary>
        private string GetMethodId(JobItem jobItem)
        {
            string sql = "SELECT sj.method FROM innovator.[CJS_JOB] j INNER JOIN innovator.[CJS_SCHEDULED_JOB] sj ON sj.id = j.template WHERE j.id=@id";
            InnovatorDBCommandParameterCollection parameters = new InnovatorDBCommandParameterCollection();
            parameters.Add("@id", InnovatorDataType.String, jobItem.Id);
            // The first row returned is used; when there is none the loop falls through to the
            // throw.
            foreach (var row in _database.InnDatabase.ExecuteSelectCommand(sql, parameters).Enumerate())
            {
                return row["method"] as string;
            }

            throw new InnovatorServerException(_errorLookup.Lookup("JobItemIsNotFound", jobItem.Id));
        }
    }
}

/*
 * Runs one pass of scheduled job execution against an Innovator server: it asks a server method
 * for the ids of jobs due now, then calls another server method once per id. Failures of single
 * jobs are logged and skipped, while cancellation or a failure fetching the id list ends the pass
 * by throwing to the caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Aras.IOM;
using Aras.Server.Agent.Jobs.Infrastructure;
using Aras.Veracode;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Agent.Jobs
{
	internal class JobsProcessor
	{
		private readonly JobsCycleSettings _processingCycleConfig;
		private readonly ILogger _logger;
		private readonly Innovator _innovator;
		private readonly string _logDb;
		private readonly string _logUser;

		internal JobsProcessor(IServerConnection serverConnection, JobsCycleSettings cycleConfig, ILogger? logger = default)
		{
			_processingCycleConfig = cycleConfig;
			_logger = logger;
			_innovator = new Innovator(serverConnection);
			
			// The sanitized log values are only needed when a logger exists; without one they stay
			// null, and the logging extensions ignore the null logger anyway.
			if (logger != null)
			{
				_logDb = VeracodeHelper.SanitizeString(_processingCycleConfig.DB);
				_logUser = VeracodeHelper.SanitizeString(_processingCycleConfig.User);
			}
		}

		internal void Start(CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// The server returns a comma-separated list; empty entries are dropped, so "A,,B"
			// yields two ids and an empty result yields none.
			var jobIdsToExecute = GetScheduledJobsIdsToExecute().Split(new []{','}, StringSplitOptions.RemoveEmptyEntries);
			_logger.GetScheduledJobsToExecute(_logDb, _logUser, jobIdsToExecute.Length.ToString(CultureInfo.InvariantCulture));
			
			if (jobIdsToExecute.Any())
			{
				ProcessScheduledJobs(jobIdsToExecute, cancellationToken);
			}
		}
		
		private void ProcessScheduledJobs(string[] ids, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			
			foreach (var id in ids)
			{
				try
				{
					cancellationToken.ThrowIfCancellationRequested();
					
					ProcessScheduledJob(id);
					
					_logger.ProcessScheduledJob(_logDb, _logUser, VeracodeHelper.SanitizeString(id));
				}
				catch (OperationCanceledException) //Shouldn't log exception
				{
					throw;
				}
				catch (Exception ex)
				{
					//We don't stop the cycle, because we don't want to skip the following jobs.
					_logger.ProcessScheduledJobFailed(ex, _logDb, _logUser, VeracodeHelper.SanitizeString(id));
				}
			}
		}

		private void ProcessScheduledJob(string id)
		{
			var method = _innovator.newItem("Method", "ProcessJob");
			method.setProperty("scheduled_job_id", id);
			var result = method.apply();

			if (result.isError())
			{
				// An error result becomes an exception so the loop in ProcessScheduledJobs can log
				// it and move on to the next id.
				throw new InvalidOperationException(result.getErrorString());
			}
		}
		
		private string GetScheduledJobsIdsToExecute()
		{
			var method = _innovator.newItem("Method", "cjs_GetScheduledJobsToExecute");
			method = method.apply();

			if (method.isError())
			{
				throw new InvalidOperationException(method.getErrorString());
			}

			return method.getResult();
		}
	}
}

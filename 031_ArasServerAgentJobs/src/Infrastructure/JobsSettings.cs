/*
 * Holds the list of per-database job cycle settings and checks that every cycle names a database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Agent.Jobs.Infrastructure
{
	internal class JobsSettings
	{
		internal IEnumerable<JobsCycleSettings> JobsProcessingCycles { get; }
		
		internal JobsSettings(List<JobsCycleSettings> jobsCycleSettingsList)
		{
			JobsProcessingCycles = jobsCycleSettingsList;
		}
	}

	internal static class JobsSettingsExtensions
	{
		internal static void Validate(this JobsSettings jobsSettings)
		{
			if (jobsSettings.JobsProcessingCycles != null)
			{
				// A null cycle list passes; any cycle with a null or empty DB throws, so one bad
				// node rejects the whole settings object.
				if (jobsSettings.JobsProcessingCycles.Any(jc => string.IsNullOrEmpty(jc.DB)))
				{
					throw new ArgumentException("DB is missing in one or more cycle nodes.");
				}
			}
		}
	}

	internal class JobsCycleSettings
	{
		public string? DB { get; set; }

		public string User { get; set; } = "JobAgentUser";

		public int Interval { get; set; } = 5;
	}
}

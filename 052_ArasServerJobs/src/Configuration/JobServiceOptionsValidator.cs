/*
 * Rejects job service options whose MaxConcurrentExecutingJobs or TimeOut is zero or negative.
 * Only the first failed check is reported, so with both set to 0 only the
 * MaxConcurrentExecutingJobs message appears.
 */
using Microsoft.Extensions.Options;

namespace Aras.Server.Jobs.Configuration;

internal class JobServiceOptionsValidator : IValidateOptions<JobServiceOptions>
{
	public ValidateOptionsResult Validate(string name, JobServiceOptions options)
	{
		if (options.MaxConcurrentExecutingJobs <= 0)
		{
			return ValidateOptionsResult.Fail("MaxConcurrentExecutingJobs must be greater than 0.");
		}

		if (options.TimeOut <= 0)
		{
			return ValidateOptionsResult.Fail("TimeOut must be greater than 0.");
		}

		return ValidateOptionsResult.Success;
	}
}

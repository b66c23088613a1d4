/*
 * Holds job service settings with defaults: at most 5 concurrently executing jobs and a 600000
 * millisecond timeout.
 */
namespace Aras.Server.Jobs.Configuration;

internal class JobServiceOptions
{
    private const int DefaultMaxConcurrentExecutingJobs = 5;
    private const int DefaultTimeOut = 600000; //10 minutes in milliseconds
    
    public int MaxConcurrentExecutingJobs { get; set; } = DefaultMaxConcurrentExecutingJobs;
    public int TimeOut { get; set; } = DefaultTimeOut;
}

using System.Linq;
using Aras.IOM;
using Aras.Server.Agent.Jobs;
using Aras.Server.Agent.Jobs.Infrastructure;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.AgentJobs;

public class JobsProcessorTests
{
    /// <summary>
    /// Answers the action attribute of the request's Method item, or null when there is none.
    /// </summary>
    private static string MethodName(System.Xml.XmlDocument body) =>
        ((System.Xml.XmlElement)body.SelectSingleNode("//Item[@type='Method']"))?.GetAttribute("action");

    [Fact]
    public void DueJobsArePickedAndEachIsProcessedEvenWhenOneFails()
    {
        // The due list "J1,,J2" holds an empty entry, and only J1 and J2 are expected to be
        // processed. ProcessJob faults for J1 only.
        using var server = new SoapServer((action, body) => MethodName(body) switch
        {
            "cjs_GetScheduledJobsToExecute" => "<Result>J1,,J2</Result>",
            "ProcessJob" when body.SelectSingleNode("//scheduled_job_id").InnerText == "J1" => "<SOAP-ENV:Fault><faultcode>1</faultcode><faultstring>job failed</faultstring></SOAP-ENV:Fault>",
            _ => "<Result>ok</Result>",
        });
        var connection = new HttpServerConnection(server.Url, "db", "JobAgentUser", "pw", null, null);

        // Start is expected to finish a whole cycle before returning, since the recorded requests
        // are read right after it.
        new JobsProcessor(connection, new JobsCycleSettings { DB = "db" }).Start();

        var processed = server.Requests.Where(r => MethodName(r.Body) == "ProcessJob")
            .Select(r => r.Body.SelectSingleNode("//scheduled_job_id").InnerText);
        // J2 is still processed after J1's fault, and the jobs are processed in list order.
        Assert.Equal(new[] { "J1", "J2" }, processed);
    }

    [Fact]
    public void ServerErrorWhenAskingForDueJobsStopsTheCycle()
    {
        // Every request answers a fault.
        using var server = new SoapServer((action, body) => "<SOAP-ENV:Fault><faultcode>1</faultcode><faultstring>no method</faultstring></SOAP-ENV:Fault>");
        var connection = new HttpServerConnection(server.Url, "db", "JobAgentUser", "pw", null, null);

        // The fault string becomes the exception message. The single recorded request shows that
        // no job is processed after the failed query.
        var error = Assert.Throws<System.InvalidOperationException>(() => new JobsProcessor(connection, new JobsCycleSettings { DB = "db" }).Start());
        Assert.Equal("no method", error.Message);
        Assert.Single(server.Requests);
    }
}

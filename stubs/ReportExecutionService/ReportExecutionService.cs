// Stand-in for the SQL Server Reporting Services execution web service client (the SOAP client
// generated for ReportExecution2005.asmx), which no package serves. A report server is a host
// outside this build: this client reaches none and does not render. It opens executions, checks that
// later calls name one, and refuses to render, so the calling code runs up to the render step.
// Only the members the SSRS report part calls are here.
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;

namespace Aras.Server.SsrsReport
{
    public class ParameterValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class ExecutionHeader
    {
        public string ExecutionID { get; set; }
    }

    public class LoadReportRequest
    {
        public LoadReportRequest(object trustedUserHeader, string report, string historyID)
        {
            Report = report;
            HistoryID = historyID;
        }

        public string Report { get; }

        public string HistoryID { get; }
    }

    public class LoadReportResponse
    {
        public ExecutionHeader ExecutionHeader { get; set; }
    }

    public class SetExecutionParametersRequest
    {
        public SetExecutionParametersRequest(ExecutionHeader executionHeader, object trustedUserHeader, ParameterValue[] parameters, string parameterLanguage)
        {
            ExecutionHeader = executionHeader;
            Parameters = parameters;
            ParameterLanguage = parameterLanguage;
        }

        public ExecutionHeader ExecutionHeader { get; }

        public ParameterValue[] Parameters { get; }

        public string ParameterLanguage { get; }
    }

    public class SetExecutionParametersResponse
    {
    }

    public class RenderRequest
    {
        public RenderRequest(ExecutionHeader executionHeader, object trustedUserHeader, string format, string deviceInfo)
        {
            ExecutionHeader = executionHeader;
            Format = format;
            DeviceInfo = deviceInfo;
        }

        public ExecutionHeader ExecutionHeader { get; }

        public string Format { get; }

        public string DeviceInfo { get; }
    }

    public class RenderResponse
    {
        public byte[] Result { get; set; }

        public string MimeType { get; set; }
    }

    public interface ReportExecutionServiceSoap
    {
        Task<LoadReportResponse> LoadReportAsync(LoadReportRequest request);

        Task<SetExecutionParametersResponse> SetExecutionParametersAsync(SetExecutionParametersRequest request);

        Task<RenderResponse> RenderAsync(RenderRequest request);
    }

    public class ReportExecutionServiceSoapClient : ReportExecutionServiceSoap
    {
        private readonly ConcurrentDictionary<string, string> _executions = new();
        private readonly EndpointAddress _remoteAddress;

        public ReportExecutionServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
        {
            _remoteAddress = remoteAddress ?? throw new ArgumentNullException(nameof(remoteAddress));
        }

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public Task<LoadReportResponse> LoadReportAsync(LoadReportRequest request)
        {
            var header = new ExecutionHeader { ExecutionID = Guid.NewGuid().ToString("N") };
            _executions[header.ExecutionID] = request.Report;
            return Task.FromResult(new LoadReportResponse { ExecutionHeader = header });
        }

        public Task<SetExecutionParametersResponse> SetExecutionParametersAsync(SetExecutionParametersRequest request)
        {
            GetReport(request.ExecutionHeader);
            return Task.FromResult(new SetExecutionParametersResponse());
        }

        public Task<RenderResponse> RenderAsync(RenderRequest request)
        {
            var report = GetReport(request.ExecutionHeader);
            throw new NotSupportedException($"No report server is available to this build: '{report}' cannot be rendered as {request.Format} at {_remoteAddress.Uri}.");
        }

        private string GetReport(ExecutionHeader header)
        {
            if (header?.ExecutionID == null || !_executions.TryGetValue(header.ExecutionID, out var report))
            {
                throw new InvalidOperationException("The execution was not opened by LoadReport.");
            }

            return report;
        }
    }
}

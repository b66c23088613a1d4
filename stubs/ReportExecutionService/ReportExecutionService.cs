// Stand-in for the SQL Server Reporting Services execution web service client (the SOAP client
// generated for ReportExecution2005.asmx), which no package serves. A report server is a host
// outside this build: this client reaches none and holds no report definitions, layouts or formats.
// It opens an execution per loaded report path, keeps the parameters set on it, and renders it as
// plain text (text/plain, UTF-8): the report path and the format asked for on the first line, then
// one "name=value" line per parameter. Only the members the SSRS report part calls are here.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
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
        private readonly ConcurrentDictionary<string, (string Report, ParameterValue[] Parameters)> _executions = new();

        public ReportExecutionServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
        {
            ArgumentNullException.ThrowIfNull(remoteAddress);
        }

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public Task<LoadReportResponse> LoadReportAsync(LoadReportRequest request)
        {
            var header = new ExecutionHeader { ExecutionID = Guid.NewGuid().ToString("N") };
            _executions[header.ExecutionID] = (request.Report, Array.Empty<ParameterValue>());
            return Task.FromResult(new LoadReportResponse { ExecutionHeader = header });
        }

        public Task<SetExecutionParametersResponse> SetExecutionParametersAsync(SetExecutionParametersRequest request)
        {
            var execution = GetExecution(request.ExecutionHeader);
            _executions[request.ExecutionHeader.ExecutionID] = (execution.Report, request.Parameters ?? Array.Empty<ParameterValue>());
            return Task.FromResult(new SetExecutionParametersResponse());
        }

        public Task<RenderResponse> RenderAsync(RenderRequest request)
        {
            var execution = GetExecution(request.ExecutionHeader);
            var text = $"{execution.Report} ({request.Format})\n" + string.Concat(execution.Parameters.Select(p => $"{p.Name}={p.Value}\n"));
            return Task.FromResult(new RenderResponse { Result = Encoding.UTF8.GetBytes(text), MimeType = "text/plain; charset=utf-8" });
        }

        private (string Report, ParameterValue[] Parameters) GetExecution(ExecutionHeader header)
        {
            if (header?.ExecutionID == null || !_executions.TryGetValue(header.ExecutionID, out var execution))
            {
                throw new InvalidOperationException("The execution was not opened by LoadReport.");
            }

            return execution;
        }
    }
}

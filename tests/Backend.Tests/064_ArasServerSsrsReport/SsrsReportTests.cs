using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.ConfigSections;
using Aras.Server.SsrsReport;
using Aras.Server.SsrsReport.DependencyInjection;
using Aras.Server.SsrsReport.Models;
using Autofac;
using Xunit;

namespace Backend.Tests.SsrsReport
{
    /// <summary>Answers every call of an interface by method name; unknown calls throw.</summary>
    public class Fake<T> : DispatchProxy
    {
        public Dictionary<string, Func<object[], object>> Calls = new();

        public static T Create(Dictionary<string, Func<object[], object>> calls)
        {
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy).Calls = calls;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name.StartsWith("get_", StringComparison.Ordinal) ? method.Name.Substring(4) : method.Name;
            return Calls.TryGetValue(name, out var call) ? call(args) : throw new NotSupportedException(method.Name);
        }
    }

    public class SsrsReportProxyTests
    {
        private readonly List<string> _log = new();
        private string _folderVariable = "Innovator Reports";
        private string _reportServer = "http://127.0.0.1/ReportServer";

        private ISsrsReportProxy Resolve()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ArasServerSsrsReportModule());
            builder.RegisterInstance(Fake<IDatabase>.Create(new() { ["Id"] = _ => "DB1" }));
            builder.RegisterInstance(Fake<IInnovatorVariables>.Create(new()
            {
                ["GetVariableValue"] = a => { _log.Add("variable " + a[0]); a[3] = true; return _folderVariable; },
            }));
            builder.RegisterInstance(Fake<IInnovatorServerConfig>.Create(new()
            {
                ["GetReportingServicesConfig"] = _ => new ReportingServicesConfig { ReportServer = _reportServer, User = "u", Password = "p", Domain = "d" },
            }));
            builder.RegisterInstance(Fake<IErrorLookup>.Create(new() { ["Lookup"] = a => "text of " + a[0] }));
            var service = Fake<ReportExecutionServiceSoap>.Create(new()
            {
                ["LoadReportAsync"] = a =>
                {
                    _log.Add("load " + ((LoadReportRequest)a[0]).Report);
                    return Task.FromResult(new LoadReportResponse { ExecutionHeader = new ExecutionHeader { ExecutionID = "e1" } });
                },
                ["SetExecutionParametersAsync"] = a =>
                {
                    var r = (SetExecutionParametersRequest)a[0];
                    _log.Add($"parameters {r.ExecutionHeader.ExecutionID} {r.ParameterLanguage} {r.Parameters[0].Name}={r.Parameters[0].Value}");
                    return Task.FromResult(new SetExecutionParametersResponse());
                },
                ["RenderAsync"] = a =>
                {
                    var r = (RenderRequest)a[0];
                    _log.Add($"render {r.ExecutionHeader.ExecutionID} {r.Format} {r.DeviceInfo}");
                    return Task.FromResult(new RenderResponse { Result = new byte[] { 1, 2 }, MimeType = "application/pdf" });
                },
            });
            builder.RegisterInstance(Fake<IReportExecutionServiceSoapFactory>.Create(new()
            {
                ["CreateReportExecutionServiceSoap"] = a =>
                {
                    var c = (NetworkCredential)a[1];
                    _log.Add($"client {a[0]} {c.Domain}\\{c.UserName}:{c.Password}");
                    return service;
                },
            }));
            return builder.Build().Resolve<ISsrsReportProxy>();
        }

        private static ReportRenderRequest Sales()
        {
            var request = new ReportRenderRequest { Report = "Sales", Format = "PDF" };
            request.ParametersList.Add(new ParameterValue { Name = "Region", Value = "West" });
            return request;
        }

        [Fact]
        public async Task Render_LoadsTheReportFromTheConfiguredFolder_SetsParameters_AndRenders()
        {
            var response = await Resolve().RenderAsync(Sales());

            Assert.Equal(new byte[] { 1, 2 }, response.Result);
            Assert.Equal("application/pdf", response.MimeType);
            Assert.Equal(new[]
            {
                "client http://127.0.0.1/ReportServer/ReportExecution2005.asmx d\\u:p",
                "variable Report Server Folder",
                "load /Innovator Reports/Sales",
                "parameters e1 en-us Region=West",
                "render e1 PDF <DeviceInfo><Parameters>True</Parameters><Area>Report</Area><Toolbar>True</Toolbar><Zoom>True</Zoom></DeviceInfo>",
            }, _log);
        }

        [Fact]
        public async Task Render_BlankFolderVariable_FallsBackToTheDatabaseId()
        {
            _folderVariable = "  ";
            await Resolve().RenderAsync(Sales());
            Assert.Contains("load /DB1/Sales", _log);
        }

        [Fact]
        public async Task Render_WithoutReportServerSetting_FailsBeforeAnyClientIsMade()
        {
            _reportServer = "";
            var ex = await Assert.ThrowsAsync<InnovatorServerException>(() => Resolve().RenderAsync(Sales()));
            Assert.Equal("text of ReportingServicesSettingsNotSpecifiedInInnovatorConfig", ex.Message);
            Assert.Empty(_log);
        }

        [Fact]
        public void Factory_HandsTheCredentialToTheClient_AndRejectsAnEmptyAddress()
        {
            var factory = new ReportExecutionServiceSoapFactory();
            var credential = new NetworkCredential("u", "p", "d");

            var client = (ReportExecutionServiceSoapClient)factory.CreateReportExecutionServiceSoap("https://127.0.0.1/ReportServer/ReportExecution2005.asmx", credential);

            Assert.Same(credential, client.ClientCredentials.Windows.ClientCredential);
            Assert.Throws<ArgumentNullException>(() => factory.CreateReportExecutionServiceSoap("", credential));
        }
    }
}

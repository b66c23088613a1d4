using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Backend.Tests.ArasServerCore;
using Backend.Tests.Support;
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

    /// <summary>
    /// Reports as a client asks for them: GET /RSGateway.aspx on the server, in the session of a
    /// signed-in user. The report server is played by the test's client of its execution service,
    /// handed in through the factory the server makes its clients with.
    /// </summary>
    [Collection(nameof(InnovatorServerHost))]
    public sealed class SsrsReportTests : IDisposable
    {
        private readonly List<string> _log = new();
        private InnovatorServerHost _server;

        public void Dispose() => _server?.Dispose();

        private void Start(bool reportServer)
        {
            var settings = new Dictionary<string, string>();
            if (reportServer)
            {
                settings["ReportingServices:ReportServer"] = "http://127.0.0.1:1/ReportServer";
                settings["ReportingServices:User"] = "u";
                settings["ReportingServices:Password"] = "p";
                settings["ReportingServices:Domain"] = "d";
            }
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
                    _log.Add($"parameters {r.ExecutionHeader.ExecutionID} {r.ParameterLanguage} " + string.Join(",", r.Parameters.Select(p => p.Name + "=" + p.Value)));
                    return Task.FromResult(new SetExecutionParametersResponse());
                },
                ["RenderAsync"] = a =>
                {
                    var r = (RenderRequest)a[0];
                    _log.Add($"render {r.ExecutionHeader.ExecutionID} {r.Format} {r.DeviceInfo}");
                    return Task.FromResult(new RenderResponse { Result = new byte[] { 1, 2 }, MimeType = "application/pdf" });
                },
            });
            var factory = Fake<IReportExecutionServiceSoapFactory>.Create(new()
            {
                ["CreateReportExecutionServiceSoap"] = a =>
                {
                    var c = (NetworkCredential)a[1];
                    _log.Add($"client {a[0]} {c.Domain}\\{c.UserName}:{c.Password}");
                    return service;
                },
            });
            _server = new InnovatorServerHost(builder =>
            {
                InnovatorServerHost.PassFrameworkLicence(builder);
                builder.RegisterInstance(factory);
            }, settings);
        }

        private async Task<(string Type, byte[] Body)> Get(string query)
        {
            using var response = await _server.Client.GetAsync("/RSGateway.aspx?" + query);
            return (response.Content.Headers.ContentType?.MediaType, await response.Content.ReadAsByteArrayAsync());
        }

        private Task SignIn() => _server.SendSoapAsync("ApplyAML", "<AML><Item type='User' action='get' select='login_name'/></AML>");

        [Fact]
        public async Task AReport_IsRenderedFromTheConfiguredFolder_WithTheNamedParameters_OnlyInASession()
        {
            Start(reportServer: true);

            var outside = await Get("irs:Report=Sales");
            await SignIn();
            var report = await Get("irs:Report=Sales&np:Region=West&np:Empty=");

            Assert.Contains("Invalid Session parameter. Access Denied!", Encoding.UTF8.GetString(outside.Body));
            Assert.Equal(("application/pdf", "1,2"), (report.Type, string.Join(",", report.Body)));
            Assert.Equal(new[]
            {
                "client http://127.0.0.1:1/ReportServer/ReportExecution2005.asmx d\\u:p",
                "load /Innovator Reports/Sales",
                "parameters e1 en-us Region=West",
                "render e1 PDF <DeviceInfo><Parameters>True</Parameters><Area>Report</Area><Toolbar>True</Toolbar><Zoom>True</Zoom></DeviceInfo>",
            }, _log);
        }

        [Fact]
        public async Task ABlankFolderVariable_FallsBackToTheDatabase_AndWithoutAReportServerTheUserIsTold()
        {
            Start(reportServer: true);
            GetItemTests.Insert(_server, "VARIABLE", ("ID", "E0000000000000000000000000000064"), ("NAME", "Report Server Folder"), ("VALUE", " "), ("PERMISSION_ID", "5DCBFD23621BF68173B5FCFD4D04727C"));
            await SignIn();
            await Get("irs:Report=Sales&rs:Format=MHTML");
            Dispose();
            Start(reportServer: false);
            await SignIn();

            var refused = await Get("irs:Report=Sales");

            Assert.Contains("load /Backend/Sales", _log);
            Assert.Contains("render e1 MHTML", _log.Last());
            Assert.Contains("The report server is not set in the server's settings (ReportingServices).", Encoding.UTF8.GetString(refused.Body));
            Assert.Single(_log, entry => entry.StartsWith("client", StringComparison.Ordinal));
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

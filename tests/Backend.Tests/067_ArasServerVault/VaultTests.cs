using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Aras.IOM.OAuth;
using Aras.IOM.ServerExtensions;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.OAuth.Model;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.BrokerService;
using Aras.Server.Vault.DependencyInjection;
using Autofac;
using Autofac.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.ServerVault
{
    public sealed class VaultTests : IDisposable
    {
        private const string FileId = "F0000000000000000000000000000001";
        private const string UserId = "U0000000000000000000000000000001";

        private readonly TestDatabase _db = new TestDatabase();
        private readonly Headers _headers = new Headers();
        private readonly List<string> _amlCalls = new List<string>();
        private readonly IContainer _container;
        private string _applyFault;

        public VaultTests()
        {
            _db.ExecuteSQL("INSERT INTO innovator.[FILE] (ID, FILENAME) VALUES ('" + FileId + "', 'drawing.pdf')");
            _db.ExecuteSQL("INSERT INTO innovator.[USER] (ID, LOGIN_NAME) VALUES ('" + UserId + "', 'jdoe')");

            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IDatabase>.Create((m, a) => m.Name == "get_InnDatabase" ? _db : throw new NotSupportedException(m.Name))).ExternallyOwned();
            builder.RegisterInstance<IErrorLookup>(new Errors());
            builder.RegisterInstance<IInnovatorContext>(_headers);
            builder.RegisterInstance(Fake<ILogonUserInfo>.Create((m, a) => m.Name == "get_ArasUserId" ? UserId : throw new NotSupportedException(m.Name)));
            builder.RegisterInstance(Fake<IDiscoveryDocumentProvider>.Create((m, a) =>
                Task.FromResult(new DiscoveryDocument("{\"token_endpoint\":\"http://127.0.0.1/oauth/connect/token\"}"))));
            builder.RegisterInstance(Fake<ITokenProviderFactory>.Create((m, a) =>
                Fake<ITokenProvider>.Create((_, _) => Task.FromResult("access:" + a[1] + "@" + a[2]))));
            builder.RegisterInstance(Fake<IApplyAml>.Create((m, a) => Apply("Apply", (XmlDocument)a[0], (XmlDocument)a[1])));
            builder.RegisterInstance(Fake<IApplyItem>.Create((m, a) => Apply("ApplyItem", (XmlDocument)a[0], (XmlDocument)a[1])));
            foreach (var unused in new[] { typeof(IInnovatorServerConfig), typeof(Aras.Common.Cryptography.ISymmetricAlgorithms), typeof(ICacheIdentity),
                         typeof(Aras.Server.Security.IPermissionsProvider), typeof(ICacheItemType), typeof(IPermissions) })
            {
                builder.RegisterInstance(Fake.Unused(unused)).As(unused);
            }
            builder.RegisterActionProcessor();
            builder.RegisterModule(new VaultModule());
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        /// <summary>The AML engine: adds the File items of the request and answers them, or answers the set fault.</summary>
        private object Apply(string call, XmlDocument inDom, XmlDocument outDom)
        {
            _amlCalls.Add(call);
            if (_applyFault != null)
            {
                Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, _applyFault);
                return null;
            }
            var result = Soap.MakeBordersImplementation(outDom);
            foreach (XmlElement item in inDom.SelectNodes("//Item[@type='File']"))
            {
                _db.ExecuteSQL("DELETE FROM innovator.[FILE] WHERE ID = '" + item.GetAttribute("id") + "'; INSERT INTO innovator.[FILE] (ID, FILENAME) VALUES ('" + item.GetAttribute("id") + "', '" + item.SelectSingleNode("filename").InnerText + "')");
                result.AppendChild(outDom.ImportNode(item, true));
            }
            return null;
        }

        private ITempContextAuthenticationBrokerImplementation Broker => _container.Resolve<ITempContextAuthenticationBrokerImplementation>();

        private static FileDownloadParameters Params(string fileId = FileId) => new FileDownloadParameters { fileId = fileId, dbName = "InnovatorSolutions" };

        [Fact]
        public void DownloadToken_IssuedForFile_ValidatesAndPromotesOnceToTheUsersAccessToken()
        {
            string token = Broker.GetFileDownloadToken(Params());

            Broker.ValidateFileDownloadToken(token, Params());
            Broker.ValidateFileDownloadToken(token, Params());
            Assert.Equal("access:jdoe@InnovatorSolutions", Broker.ValidateFileDownloadTokenAndPromoteAccessToken(token, Params()));
            // Promoting uses the token up.
            Assert.Throws<AuthenticationBrokerValidationException>(() => Broker.ValidateFileDownloadTokenAndPromote(token, Params()));
        }

        [Theory]
        [InlineData("forged")]
        [InlineData("other file")]
        [InlineData("expired")]
        public void DownloadToken_ForgedForAnotherFileOrExpired_IsRefused(string kind)
        {
            string token = Broker.GetFileDownloadToken(Params());
            var parameters = Params();
            if (kind == "forged")
                token = "0123456789ABCDEF0123456789ABCDEF";
            else if (kind == "other file")
                parameters = Params("F0000000000000000000000000000002");
            else
                _db.ExecuteSQL("UPDATE innovator.FILE_DOWNLOAD_TOKEN SET EXPIRES_ON = @past",
                    new InnovatorDBCommandParameterCollection { { "@past", InnovatorDataType.Date, DateTime.UtcNow.AddSeconds(-1) } });

            Assert.Throws<AuthenticationBrokerValidationException>(() => Broker.ValidateFileDownloadToken(token, parameters));
            Assert.Throws<AuthenticationBrokerValidationException>(() => Broker.ValidateFileDownloadTokenAndPromoteAccessToken(token, parameters));
        }

        [Fact]
        public void DownloadToken_ForUnknownFile_IsNotIssued()
        {
            Assert.Throws<AuthenticationBrokerValidationException>(() => Broker.GetFileDownloadToken(Params("F0000000000000000000000000000009")));
            Assert.Throws<AuthenticationBrokerValidationException>(() => Broker.GetFileDownloadToken(Params(null)));
        }

        private XmlDocument VaultApply(string action, string aml)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(aml);
            var outDom = new XmlDocument();
            var soapAction = _container.ResolveKeyed<IAction>(action, new PositionalParameter(0, inDom), new PositionalParameter(1, outDom));
            _container.Resolve<IActionProcessor>().Process(soapAction);
            return outDom;
        }

        /// <summary>A VAULTTOKEN as a vault server makes it: XOR(guid, time), guid, time, in base64url.</summary>
        private static string VaultToken(bool forged = false)
        {
            byte[] time = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            byte[] guid = Guid.NewGuid().ToByteArray();
            byte[] seed = guid.Select((b, i) => (byte)(b ^ time[i % time.Length] ^ (forged && i == 0 ? 1 : 0))).ToArray();
            return WebEncoders.Base64UrlEncode(seed.Concat(guid).Concat(time).ToArray());
        }

        [Theory]
        [InlineData("VaultApplyAml", "Apply")]
        [InlineData("VaultApplyItem", "ApplyItem")]
        public void VaultApply_AppliesTheAmlAndAnswersTheAddedFilesWithTheirNames(string action, string engineCall)
        {
            _headers["VAULTTOKEN"] = VaultToken();

            var outDom = VaultApply(action, "<AML><Item type='File' action='add' id='F0000000000000000000000000000003'><filename>new.txt</filename></Item>"
                                            + "<Item type='File' action='update' id='" + FileId + "'><filename>drawing.pdf</filename></Item></AML>");

            Assert.Equal(new[] { engineCall }, _amlCalls);
            var files = outDom.SelectNodes("//Message/Item[@type='File']").Cast<XmlElement>().ToList();
            Assert.Equal("F0000000000000000000000000000003", Assert.Single(files).GetAttribute("id"));
            Assert.Equal("new.txt", files[0].SelectSingleNode("filename").InnerText);
        }

        [Fact]
        public void VaultApply_WithForgedOrMissingVaultToken_IsRefusedBeforeApplying()
        {
            _headers["VAULTTOKEN"] = VaultToken(forged: true);
            Assert.Throws<InnovatorServerException>(() => VaultApply("VaultApplyAml", "<Item type='File' action='add' id='F3'><filename>a</filename></Item>"));
            _headers.Remove("VAULTTOKEN");
            Assert.Throws<InnovatorServerException>(() => VaultApply("VaultApplyAml", "<Item type='File' action='add' id='F3'><filename>a</filename></Item>"));
            Assert.Empty(_amlCalls);
        }

        [Fact]
        public void VaultApply_WhenTheApplyFaults_AnswersTheFaultAlone()
        {
            _headers["VAULTTOKEN"] = VaultToken();
            _applyFault = "No permission";

            var outDom = VaultApply("VaultApplyAml", "<Item type='File' action='add' id='F3'><filename>a</filename></Item>");

            Assert.Equal("No permission", outDom.SelectSingleNode("//faultstring").InnerText);
            Assert.Null(outDom.SelectSingleNode("//Message"));
        }

        private sealed class Headers : Dictionary<string, string>, IInnovatorContext
        {
            public HttpRequest Request => null;
            public IInnovatorSession Session => null;
            public IInnovatorApplicationState Application => null;
            public string PhysicalApplicationPath => null;
            public string ClientIPAddress => null;
            TokenValidationInfo IInnovatorContext.TokenValidationInfo => null;
            public string GetDecodedHeader(string name) => TryGetValue(name, out var value) ? value : null;
        }

        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name + " " + par1;
            public string Lookup(string name, string par1, string par2) => throw new NotSupportedException();
            public string Lookup(string name, object par1, string par2, string par3) => throw new NotSupportedException();
            public string Lookup(string name, params object[] parameters) => throw new NotSupportedException();
        }

        private class Fake : DispatchProxy
        {
            internal Func<MethodInfo, object[], object> Handler;

            protected override object Invoke(MethodInfo targetMethod, object[] args) => Handler(targetMethod, args);

            /// <summary>A dependency that these jobs take in but never call.</summary>
            public static object Unused(Type type)
            {
                var proxy = (Fake)typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes).MakeGenericMethod(type, typeof(Fake)).Invoke(null, null);
                proxy.Handler = (m, a) => throw new NotSupportedException(m.Name);
                return proxy;
            }
        }

        private static class Fake<T>
        {
            public static T Create(Func<MethodInfo, object[], object> handler)
            {
                var proxy = DispatchProxy.Create<T, Fake>();
                ((Fake)(object)proxy).Handler = handler;
                return proxy;
            }
        }
    }
}

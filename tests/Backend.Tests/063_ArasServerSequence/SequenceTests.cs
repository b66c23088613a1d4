using System;
using System.Data.Common;
using System.Reflection;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Sequence.DependencyInjection;
using Autofac;
using Autofac.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.Sequence
{
    public sealed class SequenceTests : IDisposable
    {
        private readonly TestDatabase _db = new TestDatabase();
        private readonly IContainer _container;

        public SequenceTests()
        {
            _db.ExecuteSQL("INSERT INTO innovator.SEQUENCE (ID, NAME, PREFIX, SUFFIX, PAD_TO, PAD_WITH, STEP, CURRENT_VALUE) VALUES ('S1', 'Part Number', 'P-', '-A', 5, '0', 2, 7)");

            var builder = new ContainerBuilder();
            builder.RegisterInstance(DatabaseProxy.Create(_db)).ExternallyOwned();
            builder.RegisterInstance<IErrorLookup>(new Errors());
            builder.RegisterActionProcessor();
            builder.RegisterModule(new SequenceModule());
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        /// <summary>The SOAP action as the server runs it: resolved by its name, sent through the processor.</summary>
        private XmlDocument GetNextSequence(string item)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(item);
            var outDom = new XmlDocument();
            var action = _container.ResolveKeyed<IAction>("GetNextSequence", new PositionalParameter(0, inDom), new PositionalParameter(1, outDom));
            _container.Resolve<IActionProcessor>().Process(action);
            return outDom;
        }

        [Fact]
        public void GetNextSequence_StepsTheValueAndWritesItPaddedBetweenPrefixAndSuffix()
        {
            Assert.Equal("P-00009-A", GetNextSequence("<Item><name>Part Number</name></Item>").SelectSingleNode("//Result").InnerText);
            Assert.Equal("P-00011-A", GetNextSequence("<Item id='S1'/>").SelectSingleNode("//Result").InnerText);
        }

        [Theory]
        [InlineData("<Item><name>Document</name></Item>", "GetNextSequence_SequenceNotFound Document")]
        [InlineData("<Item id='S9'/>", "GetNextSequence_SequenceCorrupted")]
        [InlineData("<Item/>", "GetNextSequence_NoNameNoID")]
        public void GetNextSequence_WritesFaultWhenSequenceCannotBeHad(string item, string faultString)
        {
            var outDom = GetNextSequence(item);

            Assert.Equal(FaultCodes.Aras_GeneralServerFault, outDom.SelectSingleNode("//faultcode").InnerText);
            Assert.Equal(faultString, outDom.SelectSingleNode("//faultstring").InnerText);
            Assert.Null(outDom.SelectSingleNode("//Result"));
        }

        private class DatabaseProxy : DispatchProxy
        {
            private InnovatorDatabase _db;

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.Name == "get_InnDatabase" ? _db : throw new NotSupportedException(targetMethod.Name);

            public static IDatabase Create(InnovatorDatabase db)
            {
                var proxy = DispatchProxy.Create<IDatabase, DatabaseProxy>();
                ((DatabaseProxy)(object)proxy)._db = db;
                return proxy;
            }
        }

        private sealed class Errors : IErrorLookup
        {
            public string Lookup(string name) => name;
            public string Lookup(string name, string par1) => name + " " + par1;
            public string Lookup(string name, string par1, string par2) => throw new NotSupportedException();
            public string Lookup(string name, object par1, string par2, string par3) => throw new NotSupportedException();
            public string Lookup(string name, params object[] parameters) => throw new NotSupportedException();
        }
    }
}

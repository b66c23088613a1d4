using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aras.Mediator;
using Aras.Mediator.Autofac;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.Server.WhereUsed.Abstractions.Internal.Entrypoints;
using Aras.Server.WhereUsed.DependencyInjection;
using Autofac;
using Autofac.Core;
using Backend.Tests.Support;
using Xunit;

namespace Backend.Tests.WhereUsed
{
    /// <summary>
    /// Where-used over an innovator schema in in-memory SQLite: Part P1 points at Document D1 through
    /// its doc property, Part P2 holds D1 through a Part Document relationship, File F1 sits in
    /// container C1.
    /// </summary>
    public sealed class WhereUsedTests : IDisposable
    {
        private static readonly ItemTypeInfo Part = new() { Id = "IT-PART", Name = "Part", InstanceData = "PART", OpenIcon = "part.svg", IsVersionable = true, PossibleIDsInPropertyDataSource = ["IT-PART"] };
        private static readonly ItemTypeInfo Document = new() { Id = "IT-DOC", Name = "Document", InstanceData = "DOCUMENT", OpenIcon = "doc.svg", PossibleIDsInPropertyDataSource = ["IT-DOC"] };
        private static readonly ItemTypeInfo PartDocument = new() { Id = "IT-PD", Name = "Part Document", InstanceData = "PART_DOCUMENT", IsRelationship = true, PossibleIDsInPropertyDataSource = ["IT-PD"] };
        private static readonly ItemTypeInfo File = new() { Id = "IT-FILE", Name = "File", InstanceData = "FILE", OpenIcon = "file.svg" };
        private static readonly ItemTypeInfo Containers = new() { Id = "IT-FCI", Name = "FileContainerItems", InstanceData = "FILECONTAINERITEMS" };
        private static readonly ItemTypeInfo Unidr = new() { Id = "IT-UR", Name = "unidr_Relationship", InstanceData = "UNIDR_RELATIONSHIP", HideItemTypeInstancesInWhereUsedAndStructure = true };
        private static readonly ItemTypeInfo[] ItemTypes = [Part, Document, PartDocument, File, Containers, Unidr];
        private static readonly RelationshipTypeInfo PartDocumentRel = new() { Name = "Part Document", RelationshipId = "IT-PD", ItemTypeName = "Part Document", SourceId = "IT-PART", ParentItemTypeName = "Part", InstanceData = "PART_DOCUMENT" };

        private readonly TestDatabase _db = new();
        private readonly IContainer _container;

        public WhereUsedTests()
        {
            _db.ExecuteSQL(@"INSERT INTO innovator.ITEMTYPE (ID, NAME, INSTANCE_DATA, IMPLEMENTATION_TYPE) VALUES ('IT-PART', 'Part', 'PART', 'table'), ('IT-PD', 'Part Document', 'PART_DOCUMENT', 'table'), ('IT-UR', 'unidr_Relationship', 'UNIDR_RELATIONSHIP', 'table');
INSERT INTO innovator.PROPERTY (ID, NAME, SOURCE_ID, DATA_SOURCE, DATA_TYPE) VALUES ('P-DOC', 'doc', 'IT-PART', 'IT-DOC', 'item'), ('P-REL', 'related_id', 'IT-PD', 'IT-DOC', 'item'), ('P-DEP', 'departure_id', 'IT-UR', 'IT-DOC', 'item');
ALTER TABLE innovator.PART ADD DOC CHAR(32);
INSERT INTO innovator.PART (ID, CONFIG_ID, KEYED_NAME, MAJOR_REV, GENERATION, DOC) VALUES ('P1', 'P1', 'Bolt', 'B', 3, 'D1'), ('P2', 'P2', 'Nut', 'A', 1, NULL);
INSERT INTO innovator.PART_DOCUMENT (ID, SOURCE_ID, RELATED_ID) VALUES ('R1', 'P2', 'D1');
INSERT INTO innovator.UNIDR_RELATIONSHIP (ID, DEPARTURE_ID) VALUES ('U1', 'D1');
INSERT INTO innovator.DOCUMENT (ID, CONFIG_ID, KEYED_NAME, MAJOR_REV, GENERATION) VALUES ('D1', 'D1', 'Spec', 'C', 2);
INSERT INTO innovator.[FILE] (ID, KEYED_NAME) VALUES ('F1', 'spec.pdf'), ('F2', 'loose.txt');
INSERT INTO innovator.FILECONTAINERLOCATOR (FILE_ID, CONTAINER_ID) VALUES ('F1', 'C1'), ('F1', 'C1');
INSERT INTO innovator.FILECONTAINERITEMS (ID, CONFIG_ID, KEYED_NAME, MAJOR_REV, GENERATION, ITEMTYPE) VALUES ('C1', 'C1', 'Spec', 'C', 2, 'IT-DOC');");

            ItemTypeInfo Find(CriteriaType criteria, string value) =>
                ItemTypes.FirstOrDefault(t => (criteria == CriteriaType.Id ? t.Id : t.Name) == value);
            ItemTypeInfo Get(CriteriaType criteria, string value) => Find(criteria, value) ?? throw new InvalidOperationException(value);

            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake.Of<IDatabase>(("get_InnDatabase", _ => _db))).ExternallyOwned();
            builder.RegisterInstance(Fake.Of<IErrorLookup>(("Lookup", a => string.Join(" ", a.Select(x => x is object[] p ? string.Join(" ", p) : x)))));
            builder.RegisterInstance(Fake.Of<ICacheItemType>(
                ("GetItemType", a => a.Length == 1 ? Get(CriteriaType.Name, ((XmlElement)a[0]).GetAttribute("type")) : Get((CriteriaType)a[0], (string)a[1])),
                ("TryGetItemType", a => Find((CriteriaType)a[0], (string)a[1]))));
            builder.RegisterInstance(Fake.Of<ICacheRelationshipType>(
                ("GetUsedasRelTypesList", a => (string)a[0] == "IT-DOC" ? new List<RelationshipTypeInfo> { PartDocumentRel } : new List<RelationshipTypeInfo>()),
                ("GetRelTypeInfo", a => PartDocumentRel)));
            builder.RegisterInstance(Fake.Of<ICache>(("CacheDriver", a => ((Delegate)a[1]).DynamicInvoke(a[0]))));
            builder.RegisterInstance(Fake.Of<IPermissions>(("GetSecuredFunctionClauseForItemType", a => _db.GetTableName((ItemTypeInfo)a[1]))));
            builder.RegisterInstance(Fake.Of<IGetItem>(("GetItemInfoFromDatabaseWithPermissionsCheck", a =>
            {
                var criteria = (ItemCriteria)a[2];
                return _db.ExecuteSelectCommand($"SELECT {string.Join(",", (IEnumerable<string>)a[1])} FROM {_db.GetTableName((ItemTypeInfo)a[0])} WHERE {criteria.SqlClause}", new InnovatorDBCommandParameterCollection(criteria));
            })));
            builder.RegisterInstance(Fake.Of<ICacheXProperties>());
            builder.RegisterInstance(Fake.Of<ILogonUserInfo>());
            builder.RegisterInstance(Fake.Of<IEnvironmentAttributeModule>());
            builder.RegisterInstance(Fake.Of<IXProperties>());
            builder.RegisterActionProcessor();
            builder.RegisterModule(new WhereUsedModule());
            _container = builder.Build();
        }

        public void Dispose()
        {
            _container.Dispose();
            _db.Dispose();
        }

        private XmlDocument RunItemAction(string name, string item)
        {
            var inDom = new XmlDocument();
            inDom.LoadXml(item);
            var outDom = new XmlDocument();
            outDom.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body/></SOAP-ENV:Envelope>");
            var action = _container.ResolveKeyed<IAction>(name, new PositionalParameter(0, inDom), new PositionalParameter(1, outDom));
            _container.Resolve<IActionProcessor>().Process(action);
            return outDom;
        }

        private T Process<T>(IAction<T> action) => _container.Resolve<IActionProcessor>().Process(action);

        private static string[] Children(XmlDocument outDom, string path) =>
            outDom.SelectNodes(path).Cast<XmlElement>().Select(e => e.GetAttribute("type") + ":" + e.GetAttribute("id") + ":" + e.GetAttribute("keyed_name")).ToArray();

        [Fact]
        public void GetItemWhereUsed_WritesTheItemWithEveryItemThatReferencesIt()
        {
            var outDom = RunItemAction("getItemWhereUsed", "<Item type='Document' id='D1'/>");

            var root = (XmlElement)outDom.SelectSingleNode("//Result/Item");
            Assert.Equal("Document:D1:Document - Spec - C.2", root.GetAttribute("type") + ":" + root.GetAttribute("id") + ":" + root.GetAttribute("keyed_name"));
            Assert.Equal("1", root.GetAttribute("loaded"));
            // P1 through its doc property, P2 through the Part Document relationship; U1's type is hidden in where-used.
            Assert.Equal(["Part:P1:Part - Bolt - B.3", "Part:P2:Part - Nut - A.1"], Children(outDom, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfARelationshipStarsTheSourceThatHoldsIt()
        {
            var outDom = RunItemAction("getItemWhereUsed", "<Item type='Part Document' id='R1'/>");

            Assert.Equal(["Part:P2:Part - * Nut - A.1"], Children(outDom, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfAFileListsItsContainersOnce()
        {
            var outDom = RunItemAction("getItemWhereUsed", "<Item type='File' id='F1'/>");

            Assert.Equal(["File:F1:File - spec.pdf - A.1"], Children(outDom, "//Result/Item"));
            Assert.Equal(["Document:C1:Document - Spec - C.2"], Children(outDom, "//Result/Item/relatedItems/Item"));
        }

        [Fact]
        public void GetItemWhereUsed_OfAFileNoContainerHoldsIsNotFound()
        {
            var error = Assert.Throws<ItemNotFoundException>(() => RunItemAction("getItemWhereUsed", "<Item type='File' id='F2'/>"));
            Assert.Equal("0", error.FaultCode);
        }

        [Fact]
        public void GetItemWhereUsed_RefusesAnItemWithoutId()
        {
            var error = Assert.Throws<InnovatorServerException>(() => RunItemAction("getItemWhereUsed", "<Item type='Document'/>"));
            Assert.Equal("XmlItem_IdIsEmpty", error.Message);
        }

        [Fact]
        public void GetAffectedItems_WritesEachReferencingItemOnceWithItsType()
        {
            _db.ExecuteSQL("INSERT INTO innovator.PROPERTY (ID, NAME, SOURCE_ID, DATA_SOURCE, DATA_TYPE) VALUES ('P-DOC2', 'doc2', 'IT-PART', 'IT-DOC', 'item'); ALTER TABLE innovator.PART ADD DOC2 CHAR(32); UPDATE innovator.PART SET DOC2 = 'D1' WHERE ID = 'P1'");

            var outDom = RunItemAction("getAffectedItems", "<Item type='Document' id='D1'/>");

            Assert.Equal(["Part Document:R1:", "Part:P1:", "unidr_Relationship:U1:"], Children(outDom, "//Result/Item").OrderBy(x => x, StringComparer.Ordinal));
        }

        [Fact]
        public void GetFirstItemUsage_NamesTheFirstReferencingItemAndProperty()
        {
            Assert.Equal(("Part", "Bolt", "doc"), Process(new GetFirstItemUsage(Document, "D1", new Dictionary<string, List<string>>())));
        }

        [Fact]
        public void GetFirstItemUsage_IgnoresItemsDeletedWithIt()
        {
            Assert.Null(Process(new GetFirstItemUsage(Document, "D1", new Dictionary<string, List<string>> { ["P1"] = new() })));
        }

        [Fact]
        public void GetRelationshipTypesWhereItemTypeUsedAsRelated_ListsEachRelationshipRow()
        {
            Assert.Equal([("Part Document", "R1")], Process(new GetRelationshipTypesWhereItemTypeUsedAsRelated(Document, "D1")).ToArray());
        }

        /// <summary>An interface whose named members answer through the given functions; others throw.</summary>
        private class Fake : DispatchProxy
        {
            private Dictionary<string, Func<object[], object>> _members;

            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                _members.TryGetValue(targetMethod.Name, out var member) ? member(args) : throw new NotSupportedException(targetMethod.Name);

            public static T Of<T>(params (string Name, Func<object[], object> Member)[] members)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._members = members.ToDictionary(m => m.Name, m => m.Member);
                return proxy;
            }
        }
    }
}

/*
 * Calls the where-used action records directly through the action processor, with no HTTP server
 * involved. An Autofac container registers WhereUsedModule together with DispatchProxy fakes of
 * the services it needs, and every fake reads from an in-memory SQLite test database seeded in the
 * constructor. Each test builds an action record, resolves IActionProcessor and processes the
 * record. A fake answers only the members named when it was made, and any other call throws
 * NotSupportedException. A test therefore fails at once if the module reaches a service that has
 * no stub.
 */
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
    /// The where-used entrypoints other parts call by record (no part of the build sends them yet, so
    /// no user reaches them through the server), over an innovator schema in in-memory SQLite: Part P1 points at Document D1 through
    /// its doc property, Part P2 holds D1 through a Part Document relationship, File F1 sits in
    /// container C1.
    /// </summary>
    public sealed class WhereUsedTests : IDisposable
    {
        /// <summary>
        /// Each type lists its own id in PossibleIDsInPropertyDataSource; the item type cache fake
        /// looks the types up by Id or Name.
        /// </summary>
        private static readonly ItemTypeInfo Part = new() { Id = "IT-PART", Name = "Part", InstanceData = "PART", OpenIcon = "part.svg", IsVersionable = true, PossibleIDsInPropertyDataSource = ["IT-PART"] };
        private static readonly ItemTypeInfo Document = new() { Id = "IT-DOC", Name = "Document", InstanceData = "DOCUMENT", OpenIcon = "doc.svg", PossibleIDsInPropertyDataSource = ["IT-DOC"] };
        private static readonly ItemTypeInfo PartDocument = new() { Id = "IT-PD", Name = "Part Document", InstanceData = "PART_DOCUMENT", IsRelationship = true, PossibleIDsInPropertyDataSource = ["IT-PD"] };
        private static readonly ItemTypeInfo File = new() { Id = "IT-FILE", Name = "File", InstanceData = "FILE", OpenIcon = "file.svg" };
        private static readonly ItemTypeInfo Containers = new() { Id = "IT-FCI", Name = "FileContainerItems", InstanceData = "FILECONTAINERITEMS" };
        /// <summary>
        /// The hidden flag is set here; its U1 row points at D1 through departure_id, yet the
        /// expected answers never include it.
        /// </summary>
        private static readonly ItemTypeInfo Unidr = new() { Id = "IT-UR", Name = "unidr_Relationship", InstanceData = "UNIDR_RELATIONSHIP", HideItemTypeInstancesInWhereUsedAndStructure = true };
        private static readonly ItemTypeInfo[] ItemTypes = [Part, Document, PartDocument, File, Containers, Unidr];
        /// <summary>
        /// The only relationship type. The relationship cache fake returns it for every
        /// GetRelTypeInfo call.
        /// </summary>
        private static readonly RelationshipTypeInfo PartDocumentRel = new() { Name = "Part Document", RelationshipId = "IT-PD", ItemTypeName = "Part Document", SourceId = "IT-PART", ParentItemTypeName = "Part", InstanceData = "PART_DOCUMENT" };

        private readonly TestDatabase _db = new();
        private readonly IContainer _container;

        public WhereUsedTests()
        {
            // ITEMTYPE rows exist only for the three types that own item properties aimed at
            // IT-DOC. PART gets a DOC column so that P1 can point at D1. The locator row for F1 in
            // C1 is inserted twice, and F2 sits in no container.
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

            // Compares by Id or by Name depending on the criteria, and returns null when nothing
            // matches.
            ItemTypeInfo Find(CriteriaType criteria, string value) =>
                ItemTypes.FirstOrDefault(t => (criteria == CriteriaType.Id ? t.Id : t.Name) == value);
            // Throws with the missing value, so a lookup of an unknown type is easy to see in a
            // failing test.
            ItemTypeInfo Get(CriteriaType criteria, string value) => Find(criteria, value) ?? throw new InvalidOperationException(value);

            var builder = new ContainerBuilder();
            // Registered ExternallyOwned, so disposing the container leaves the instance alone;
            // the database is disposed after the container.
            builder.RegisterInstance(Fake.Of<IDatabase>(("get_InnDatabase", _ => _db))).ExternallyOwned();
            // Joins the arguments with spaces and flattens one object[] argument one level, so
            // ("E", ["a", "b"]) becomes "E a b".
            builder.RegisterInstance(Fake.Of<IErrorLookup>(("Lookup", a => string.Join(" ", a.Select(x => x is object[] p ? string.Join(" ", p) : x)))));
            // The one-argument overload takes an XmlElement and looks its type attribute up by
            // name; the two-argument overload takes the criteria and the value.
            builder.RegisterInstance(Fake.Of<ICacheItemType>(
                ("GetItemType", a => a.Length == 1 ? Get(CriteriaType.Name, ((XmlElement)a[0]).GetAttribute("type")) : Get((CriteriaType)a[0], (string)a[1])),
                ("TryGetItemType", a => Find((CriteriaType)a[0], (string)a[1]))));
            builder.RegisterInstance(Fake.Of<ICacheRelationshipType>(
                ("GetUsedasRelTypesList", a => (string)a[0] == "IT-DOC" ? new List<RelationshipTypeInfo> { PartDocumentRel } : new List<RelationshipTypeInfo>()),
                ("GetRelTypeInfo", a => PartDocumentRel)));
            // Calls the delegate in a[1] with a[0] every time, so nothing is actually cached.
            builder.RegisterInstance(Fake.Of<ICache>(("CacheDriver", a => ((Delegate)a[1]).DynamicInvoke(a[0]))));
            // The secured clause is just the type's table name, so the permission step filters out
            // no rows.
            builder.RegisterInstance(Fake.Of<IPermissions>(("GetSecuredFunctionClauseForItemType", a => _db.GetTableName((ItemTypeInfo)a[1]))));
            // Selects the requested columns from the type's table, with the criteria's SQL clause
            // and parameters taken from the same criteria.
            builder.RegisterInstance(Fake.Of<IGetItem>(("GetItemInfoFromDatabaseWithPermissionsCheck", a =>
            {
                var criteria = (ItemCriteria)a[2];
                return _db.ExecuteSelectCommand($"SELECT {string.Join(",", (IEnumerable<string>)a[1])} FROM {_db.GetTableName((ItemTypeInfo)a[0])} WHERE {criteria.SqlClause}", new InnovatorDBCommandParameterCollection(criteria));
            })));
            // These services are registered with no members, so any call to them throws.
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

        /// <summary>
        /// A fresh processor is resolved from the container for each action.
        /// </summary>
        private T Process<T>(IAction<T> action) => _container.Resolve<IActionProcessor>().Process(action);

        [Fact]
        public void GetFirstItemUsage_NamesTheFirstReferencingItemAndProperty()
        {
            // P1's doc property holds D1, so the first usage is answered as the item type name,
            // the keyed name and the property name.
            Assert.Equal(("Part", "Bolt", "doc"), Process(new GetFirstItemUsage(Document, "D1", new Dictionary<string, List<string>>())));
        }

        [Fact]
        public void GetFirstItemUsage_IgnoresItemsDeletedWithIt()
        {
            // When P1 is keyed in the dictionary of items deleted together with D1, no usage is
            // answered.
            Assert.Null(Process(new GetFirstItemUsage(Document, "D1", new Dictionary<string, List<string>> { ["P1"] = new() })));
        }

        [Fact]
        public void GetRelationshipTypesWhereItemTypeUsedAsRelated_ListsEachRelationshipRow()
        {
            // One pair of relationship type name and row id for each relationship row whose
            // related_id is D1; here that is only R1.
            Assert.Equal([("Part Document", "R1")], Process(new GetRelationshipTypesWhereItemTypeUsedAsRelated(Document, "D1")).ToArray());
        }

        /// <summary>An interface whose named members answer through the given functions; others throw.</summary>
        private class Fake : DispatchProxy
        {
            /// <summary>
            /// Maps a member name to the function that answers calls to it; overloads share one
            /// entry, so the function tells them apart by argument count.
            /// </summary>
            private Dictionary<string, Func<object[], object>> _members;

            /// <summary>
            /// Dispatches on the method name only, and throws for any member not supplied.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                _members.TryGetValue(targetMethod.Name, out var member) ? member(args) : throw new NotSupportedException(targetMethod.Name);

            public static T Of<T>(params (string Name, Func<object[], object> Member)[] members)
            {
                // DispatchProxy.Create returns a generated class that derives from Fake and
                // implements T. The cast through object reaches the Fake part so its members can
                // be set after construction.
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy)._members = members.ToDictionary(m => m.Name, m => m.Member);
                return proxy;
            }
        }
    }
}

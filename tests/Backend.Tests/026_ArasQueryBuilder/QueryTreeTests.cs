/*
 * Builds a small query tree by hand and checks how it behaves: the order in which the condition
 * visitor and the tree visitor walk it, what Clone copies, how query item properties and
 * aggregates compare, and how ParametersHelper merges parameters into an item. Tree() returns a
 * fresh part-and-BOM definition on each call, so no test sees another test's changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Xunit;

namespace Backend.Tests.QueryBuilder
{
    public class QueryTreeTests
    {
        /// <summary>
        /// Records each visited node as a string, so a walk's order can be compared as a list:
        /// operators by a short tag, properties by name and constants by value. It overrides no
        /// Visit for aggregates such as Max.
        /// </summary>
        private sealed class Recorder : ExpressionVisitorEmpty
        {
            public readonly List<string> Visits = new List<string>();
            public override void Visit(AndExpression expression) => Visits.Add("and");
            public override void Visit(EqualExpression expression) => Visits.Add("eq");
            public override void Visit(InExpression expression) => Visits.Add("in");
            public override void Visit(Property value) => Visits.Add(value.QueryItemProperty.Name);
            public override void Visit(Constant value) => Visits.Add(value.Value);
        }

        /// <summary>
        /// Records items by Alias, references by RefId and the definition by a fixed tag, giving
        /// the tree walk's order as a list.
        /// </summary>
        private sealed class TreeRecorder : QueryDefinitionVisitor
        {
            public readonly List<string> Visits = new List<string>();
            public override void Visit(QueryItem queryItem) => Visits.Add(queryItem.Alias);
            public override void Visit(QueryReference queryReference) => Visits.Add(queryReference.RefId);
            public override void Visit(QueryDefinition queryDefinition) => Visits.Add("definition");
        }

        /// <summary>A part (P) with its BOM relationships (B) under it, through the reference R.</summary>
        private static QueryDefinition Tree()
        {
            var part = new QueryItem { Alias = "Part", RefId = "P" };
            foreach (var name in new[] { "id", "state" })
            {
                // Each property points back to part as its QueryItem, and the property equality
                // checks below compare that owner.
                part.AvailableProperties[name] = new QueryItemProperty { Name = name, QueryItem = part };
            }

            var bom = new QueryItem { Alias = "Bom", RefId = "B" };
            // The reference is registered on both ends: as part's outgoing reference and as bom's
            // incoming reference.
            var reference = new QueryReference { RefId = "R", ParentQueryItem = part, ChildQueryItem = bom };
            part.OutgoingReferences.Add(reference);
            bom.IncomingReferences.Add(reference);
            // ExecutionPath is a List<string>, so the clone test can cast it and add to it.
            return new QueryDefinition { QueryItem = part, ExecutionPath = new List<string>() };
        }

        [Fact]
        public void ConditionWalk_VisitsOperandsBeforeTheirExpression()
        {
            var part = Tree().QueryItem;
            var condition = new AndExpression
            {
                new EqualExpression(new Property(part.AvailableProperties["state"]), new Constant("Released")),
                new InExpression(new Property(part.AvailableProperties["id"]), new List<string> { "1" }),
            };
            var recorder = new Recorder();

            condition.Accept(recorder);

            // Post-order: each comparison's property and constant come before the comparison, and
            // both comparisons come before the And. The In's value list adds nothing, so only its
            // property shows.
            Assert.Equal(new[] { "state", "Released", "eq", "id", "in", "and" }, recorder.Visits);
        }

        [Fact]
        public void ConditionWalk_ValueWithoutVisitFails()
        {
            var max = new EqualExpression(new Max(new List<string> { "R" }, "name"), new Constant("1"));

            // The walk reaches a Max, which Recorder does not handle, and the test expects
            // InvalidOperationException rather than a silent skip.
            Assert.Throws<InvalidOperationException>(() => max.Accept(new Recorder()));
        }

        [Fact]
        public void TreeWalk_VisitsChildrenBeforeParents()
        {
            var recorder = new TreeRecorder();

            Tree().Accept(recorder);

            // Bom is the child under R, so it comes first, then R, then its parent Part, and the
            // definition last.
            Assert.Equal(new[] { "Bom", "R", "Part", "definition" }, recorder.Visits);
        }

        [Fact]
        public void Clone_TrimsWithoutTouchingTheOriginal()
        {
            var definition = Tree();
            var clone = definition.Clone();

            // Both the clone's references and its ExecutionPath are changed, so the checks below
            // show that Clone gave it lists of its own.
            clone.QueryItem.OutgoingReferences.Clear();
            ((List<string>)clone.ExecutionPath).Add("R");

            Assert.Single(definition.QueryItem.OutgoingReferences);
            Assert.Empty(definition.ExecutionPath);
            // The clone stands for its original, so properties of either match both.
            Assert.Equal(definition.QueryItem, clone.QueryItem);
            // Names compare without regard to case, and owners compare by equality rather than by
            // reference: ID on the clone's item equals id on the original's item.
            Assert.Equal(new QueryItemProperty { Name = "ID", QueryItem = clone.QueryItem }, definition.QueryItem.AvailableProperties["id"]);
        }

        [Fact]
        public void QueryItemProperty_OtherQueryItemOrMissingOwnerIsNotEqual()
        {
            var item = new QueryItem { RefId = "A" };

            // The names are the same but the owners have different RefIds, so the properties
            // differ; equality needs matching owners.
            Assert.NotEqual(new QueryItemProperty { Name = "id", QueryItem = item }, new QueryItemProperty { Name = "id", QueryItem = new QueryItem { RefId = "B" } });
            // A property with an owner never equals one without, while two ownerless properties
            // match even when the case of Name differs.
            Assert.NotEqual(new QueryItemProperty { Name = "id", QueryItem = item }, new QueryItemProperty { Name = "id" });
            Assert.Equal(new QueryItemProperty { Name = "id" }, new QueryItemProperty { Name = "Id" });
        }

        [Fact]
        public void Aggregates_AnyMatchesOnPropertyAndFirstReferenceOnly()
        {
            var any = new Any(new List<string> { "R", "S" }, "team");

            // The second references S and T differ, yet the two match, because only the property
            // and the first reference count.
            Assert.Equal(any, new Any(new List<string> { "R", "T" }, "team"));
            // The first reference R is the same, so only the case of the property name differs,
            // and team does not match Team.
            Assert.NotEqual(any, new Any(new List<string> { "R" }, "Team"));
            // Two Counts over the same reference are still unequal when compared as Aggregate.
            Assert.NotEqual<Aggregate>(new Count(new List<string> { "R" }), new Count(new List<string> { "R" }));
        }

        [Fact]
        public void AppendParameters_UpdatesExistingAndAddsMissing()
        {
            // The connection is never logged in here; the item comes from newItem and is filled by
            // loadAML below.
            var definition = new Innovator(new HttpServerConnection("http://localhost:5000", "Backend", "admin", "admin", null, null)).newItem();
            definition.loadAML(@"<Item type=""qry_QueryDefinition""><Relationships><Item type=""qry_QueryParameter""><name>a</name><value>1</value></Item><Item type=""qry_QueryParameter""><name>b</name><value>2</value></Item></Relationships></Item>");

            // a is already in the item and takes its new value in place; b is not in the
            // dictionary and keeps 2; c is missing and is appended after the others. The result is
            // a=10, b=2, c=30.
            ParametersHelper.AppendParameters(new Dictionary<string, string> { ["a"] = "10", ["c"] = "30" }, definition);

            // Reads each parameter back as name=value in document order, so the assert checks
            // order as well as values.
            var values = definition.getRelationships("qry_QueryParameter").Enumerate().Select(p => p.getProperty("name") + "=" + p.getProperty("value"));
            Assert.Equal(new[] { "a=10", "b=2", "c=30" }, values);
        }
    }
}

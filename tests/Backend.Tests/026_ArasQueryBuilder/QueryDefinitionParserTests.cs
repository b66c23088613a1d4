using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Xunit;

namespace Backend.Tests.QueryBuilder
{
    public class QueryDefinitionParserTests
    {
        private sealed class NoServer : IServerConnection
        {
            public void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom) => throw new NotSupportedException();
            public string getUserID() => "U1";
            public string GetDatabaseName() => "Main";
            public string getFileUrl(string fileId, UrlType type, VaultUrlType vaultUrlType) => throw new NotSupportedException();
        }

        private sealed class Properties : IPropertiesProvider
        {
            public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel) =>
                new[] { "id", "name", "source_id", "related_id", "state" }
                    .Select(n => new QueryItemPropertyModel(n, n, n, "string", false, n, queryItemModel.RefId)).ToList();
        }

        internal static readonly Innovator Inn = new Innovator(new NoServer());

        private static string Esc(string xml) => System.Security.SecurityElement.Escape(xml);

        private const string BomJoin = "<condition><eq><property name='id' query_items_xpath=\"../Item[ref_id='P']\"/><property name='source_id'/></eq></condition>";

        /// <summary>A part (P) with its BOM relationships (B) under it.</summary>
        internal static Item Definition(string partFilter = null, string rootFilter = null, string parameters = "", string bomFilter = null)
        {
            var item = Inn.newItem();
            item.loadAML($@"<Item type=""qry_QueryDefinition""><Relationships>
<Item type=""qry_QueryItem""><alias>Part</alias><item_type>T1</item_type><ref_id>P</ref_id>
  <filter_xml>{Esc(partFilter ?? "")}</filter_xml>
  <Relationships>
    <Item type=""qry_QueryItemSelectProperty""><property_name>name</property_name></Item>
    <Item type=""qry_QueryItemSortProperty""><property_name>state</property_name><sort_order>2</sort_order></Item>
    <Item type=""qry_QueryItemSortProperty""><property_name>name</property_name><sort_order>1</sort_order><sort_order_direction>descending</sort_order_direction></Item>
  </Relationships></Item>
<Item type=""qry_QueryItem""><alias>Bom</alias><item_type>T2</item_type><ref_id>B</ref_id></Item>
<Item type=""qry_QueryReference""><child_ref_id>P</child_ref_id><filter_xml>{Esc(rootFilter ?? "")}</filter_xml></Item>
<Item type=""qry_QueryReference""><ref_id>R</ref_id><parent_ref_id>P</parent_ref_id><child_ref_id>B</child_ref_id>
  <filter_xml>{Esc(bomFilter ?? BomJoin)}</filter_xml></Item>
{parameters}
</Relationships></Item>");
            return item;
        }

        internal static QueryDefinition Parse(Item definition, bool xpath = false) =>
            new QueryDefinitionParser(new Properties()) { EnableQueryItemsXPathOnQueryItemProcessing = xpath }.Parse(definition);

        [Fact]
        public void Parse_BuildsTheQueryTreeFromTheDefinitionItem()
        {
            var definition = Parse(Definition("<condition><and><eq><property name='state'/><constant>Released</constant></eq><null><property name='name'/></null></and></condition>"));

            var part = definition.QueryItem;
            Assert.Equal(("Part", "T1", "P"), (part.Alias, part.ItemTypeId, part.RefId));
            Assert.Empty(part.IncomingReferences);
            Assert.Equal(new[] { "name" }, part.SelectPropertyNames);
            Assert.Equal(new[] { ("name", true), ("state", false) }, part.SortOrder.Select(s => (s.Property.Name, s.Desc)));

            var and = Assert.IsType<AndExpression>(part.Condition);
            var eq = Assert.IsType<EqualExpression>(and.Expressions[0]);
            Assert.Same(part.AvailableProperties["state"], ((Property)eq.FirstOperand).QueryItemProperty);
            Assert.Equal("Released", ((Constant)eq.SecondOperand).Value);
            Assert.IsType<NullExpression>(and.Expressions[1]);

            var reference = Assert.Single(part.OutgoingReferences);
            Assert.Equal("R", reference.RefId);
            Assert.Same(part, reference.ParentQueryItem);
            Assert.Same(reference, Assert.Single(reference.ChildQueryItem.IncomingReferences));
            Assert.Equal("Bom", reference.ChildQueryItem.Alias);

            // The join condition names the parent's id through query_items_xpath and the child's
            // source_id by default.
            var join = Assert.IsType<EqualExpression>(reference.Condition);
            Assert.Same(part, ((Property)join.FirstOperand).QueryItemProperty.QueryItem);
            Assert.Same(reference.ChildQueryItem, ((Property)join.SecondOperand).QueryItemProperty.QueryItem);
        }

        [Fact]
        public void Parse_StartReferenceWithFilterBecomesTheRootsIncomingReference()
        {
            var definition = Parse(Definition(rootFilter: "<condition><in><property name='id'/><constant>1</constant><constant>2</constant></in></condition>"));

            var start = Assert.Single(definition.QueryItem.IncomingReferences);
            Assert.Null(start.ParentQueryItem);
            Assert.Equal(new[] { "1", "2" }, Assert.IsType<InExpression>(start.Condition).InCollection);
        }

        [Fact]
        public void Parse_PutsParametersIntoConstantsAndKeepsTheRawText()
        {
            var parameters = @"<Item type=""qry_QueryParameter""><name>State</name><value>Released</value></Item>";
            var definition = Parse(Definition("<condition><like><property name='name'/><constant>$$x $state</constant></like></condition>", parameters: parameters));

            var constant = (Constant)((LikeExpression)definition.QueryItem.Condition).SecondOperand;
            Assert.Equal("$x Released", constant.Value);
            Assert.Equal("$$x $state", constant.RawValue);
        }

        [Fact]
        public void Parse_UnknownParameterFails()
        {
            var parameters = @"<Item type=""qry_QueryParameter""><name>Other</name><value>1</value></Item>";
            Assert.Throws<ArgumentException>(() => Parse(Definition("<condition><eq><property name='name'/><constant>$state</constant></eq></condition>", parameters: parameters)));
        }

        [Fact]
        public void Parse_WithoutParametersLeavesEnvironmentAttributesAsWritten()
        {
            var definition = Parse(Definition("<condition><ne><property name='name'/><constant>$UserCountry</constant></ne></condition>"));

            Assert.Equal("$UserCountry", ((Constant)((NotEqualExpression)definition.QueryItem.Condition).SecondOperand).RawValue);
        }

        [Fact]
        public void Parse_QueryItemsXPathOnItemConditionsNeedsTheSwitch()
        {
            var filter = "<condition><eq><property name='id'/><property name='source_id' query_items_xpath=\"../Item[ref_id='B']\"/></eq></condition>";

            var plain = (EqualExpression)Parse(Definition(filter)).QueryItem.Condition;
            Assert.Equal("P", ((Property)plain.SecondOperand).QueryItemProperty.QueryItem.RefId);

            var switched = (EqualExpression)Parse(Definition(filter), xpath: true).QueryItem.Condition;
            Assert.Equal("B", ((Property)switched.SecondOperand).QueryItemProperty.QueryItem.RefId);
        }

        [Theory]
        [InlineData("<condition><eq><property name='weight'/><constant>1</constant></eq></condition>", typeof(KeyNotFoundException))]
        [InlineData("<condition><between><property name='id'/></between></condition>", typeof(NotSupportedException))]
        [InlineData("<condition><eq><property name='id'/></eq></condition>", typeof(ArgumentException))]
        public void Parse_RejectsConditionsItCannotRead(string filter, Type exception)
        {
            Assert.Throws(exception, () => Parse(Definition(filter)));
        }

        [Fact]
        public void Parse_ReferenceToUnknownQueryItemFails()
        {
            var definition = Definition(bomFilter: "");
            definition.getRelationships("qry_QueryReference").getItemByIndex(1).setProperty("child_ref_id", "X");

            Assert.Throws<ArgumentException>(() => Parse(definition));
        }

        [Fact]
        public void Parse_ReadsAggregatesAndMethodCalls()
        {
            var definition = Parse(Definition(
                "<condition><or><gt><count><query_reference_path>R</query_reference_path></count><constant>0</constant></gt>" +
                "<exists><query_reference_path>R</query_reference_path></exists>" +
                "<method name='MacPolicy.String.Contains'><property name='name'/><variable name='v'/></method><not><true/></not></or></condition>"));

            var or = (OrExpression)definition.QueryItem.Condition;
            Assert.Equal(new[] { "R" }, ((Count)((GreaterExpression)or.Expressions[0]).FirstOperand).RefIdPath);
            Assert.Equal(new[] { "R" }, ((Exists)((ExistsExpression)or.Expressions[1]).Value).RefIdPath);
            var method = (MethodCallExpression)or.Expressions[2];
            Assert.Equal("MacPolicy.String.Contains", (string)method.MethodName);
            Assert.Equal("v", ((Variable)method.Parameters[1]).Name);
            Assert.IsType<TrueExpression>(((NotExpression)or.Expressions[3]).Expression);
        }
    }
}

/*
 * Tests item analysis without a server. An ItemAnalysisEngine runs four analyzers over a User item
 * built from an action and a where attribute. A suppressor built from in-memory suppression XML
 * decides which violations are silenced. Suppression sources are plain strings wrapped in Content
 * and read by a SuppressionManager once UpdateSuppressedRules runs, and Suppressed asks the
 * manager directly about a hand-made violation. The last tests load suppressions from a temporary
 * folder and from embedded resources, and check the where-clause column parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.Server.ItemAnalysis;
using Aras.Server.ItemAnalysis.Analyzers;
using Aras.Server.ItemAnalysis.Suppressions;
using Aras.Server.ItemAnalysis.Suppressions.Core;
using Xunit;

namespace Backend.Tests.ItemAnalysis
{
    public class ItemAnalysisTests
    {
        /// <summary>
        /// Only get is an allowed action; the other three analyzers inspect the where attribute.
        /// </summary>
        private sealed class Analyzers : IAnalyzersProvider
        {
            public IReadOnlyCollection<IItemAnalyzer> GetAnalyzers() => new IItemAnalyzer[]
            {
                new ItemActionAnalyzer(new[] { "get" }),
                new DeprecateSubSelectInWhereClauseAnalyzer(),
                new CallFunctionInWhereAnalyzer(),
                new ColumnsInWhereMatchItemPropertiesAnalyzer(),
            };
        }

        private sealed class Content : ISuppressionContentManager
        {
            private readonly string _xml;
            public Content(string xml) { _xml = xml; }
            public string ReadSuppressionXmlContents() => _xml;
        }

        /// <summary>
        /// The only table and columns the column analyzer accepts for a User item: login_name and
        /// id.
        /// </summary>
        private static readonly ItemDatabaseModel UserTable = new ItemDatabaseModel("User",
            new[] { new PropertyDatabaseModel("login_name", false), new PropertyDatabaseModel("id", false) });

        /// <summary>
        /// The where attribute is set only when given, so null yields an item without one. The
        /// database model falls back to UserTable.
        /// </summary>
        private static ItemModel Item(string action, string where, ItemDatabaseModel db = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Item type='User'/>");
            doc.DocumentElement.SetAttribute("action", action);
            if (where != null)
            {
                doc.DocumentElement.SetAttribute("where", where);
            }

            return new ItemModel(doc.DocumentElement, db ?? UserTable);
        }

        private static string Suppressions(params string[] rules) =>
            "<itemAnalysis><suppressions>" + string.Concat(rules) + "</suppressions></itemAnalysis>";

        /// <summary>
        /// Each string becomes a separate source, so a broken source does not stop the others from
        /// loading. The rules are read by UpdateSuppressedRules before the manager is returned.
        /// </summary>
        private static SuppressionManager Manager(params string[] xml)
        {
            var manager = new SuppressionManager(xml.Select(x => (ISuppressionContentManager)new Content(x)).ToList());
            manager.UpdateSuppressedRules();
            return manager;
        }

        /// <summary>
        /// With no rules the suppressions element is empty and nothing is silenced.
        /// </summary>
        private static ItemAnalysisResult Analyze(ItemModel item, params string[] rules) =>
            new ItemAnalysisEngine(new Analyzers(), new ItemSqlViolationSuppressor(Manager(Suppressions(rules)))).AnalyzeItem(item);

        private static bool Suppressed(SuppressionManager manager, string category, string condition)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<condition/>");
            doc.DocumentElement.InnerText = condition;
            // The condition text sits in the location element, which suppression templates are
            // matched against. The item is a get without a where attribute.
            var violation = new Violation(category, "m", new ViolationLocation(doc.DocumentElement));
            return manager.IsSuppressedRule(new ViolationSuppressionContext(violation, Item("get", null), new PropertyBag()));
        }

        [Fact]
        public void Analysis_ReportsEachRuleBroken()
        {
            // Worked case: delete breaks the action rule, SELECT and UPPER break the where rules,
            // alias u is not the item's table, and cost is no User column. [USER] is accepted, so
            // exactly five messages result.
            var result = Analyze(Item("delete", "u.login_name = UPPER('a') AND id IN (SELECT id FROM [ALIAS]) AND [USER].cost = 1"));

            var messages = result.Violations.Select(v => v.Message).ToList();
            Assert.True(result.HasVulnerability);
            Assert.Contains("Action 'delete' is not supported.", messages);
            Assert.Contains("SQL token 'SELECT' is forbidden in the where attribute.", messages);
            Assert.Contains("Call of function 'UPPER' is not allowed in the where attribute.", messages);
            Assert.Contains("Table name 'u' does not refer to the item type.", messages);
            Assert.Contains("Column 'cost' does not refer to a property of the item.", messages);
            Assert.Equal(5, messages.Count);
        }

        [Fact]
        public void CleanItem_HasNoViolation_AllowedFunctionsAndOwnTableAccepted()
        {
            // N-prefixed strings, GETUTCDATE and getdate all pass, and an item without a where
            // attribute has nothing to check.
            var result = Analyze(Item("get", "[User].login_name = N'admin' AND id <> '1' OR GETUTCDATE() > getdate()"));

            Assert.False(result.HasVulnerability);
            Assert.Empty(result.SuppressedViolations);
            Assert.False(Analyze(Item("get", null)).HasVulnerability);
        }

        [Fact]
        public void ColumnCheck_IsSkippedWithoutDatabaseModel()
        {
            // With the empty model, the unknown column anything is not reported.
            Assert.False(Analyze(Item("get", "anything = 1", ItemDatabaseModel.Empty)).HasVulnerability);
        }

        [Fact]
        public void WhereSyntaxError_IsReportedOnce()
        {
            // A where attribute that cannot be parsed yields only the syntax error, with no
            // further violations from the other where analyzers.
            var result = Analyze(Item("get", "login_name = = 1"));

            var violation = Assert.Single(result.Violations);
            Assert.Equal(ViolationCategories.SqlSyntaxError, violation.Category);
            Assert.StartsWith(@"Parse error occurred during analyze where attribute:\r\n", violation.Message);
        }

        [Fact]
        public void WhereAttributeSuppression_SilencesMatchingWhere_ButNotOtherValueKinds()
        {
            string rule = "<whereAttribute><template>login_name = UPPER(@Parameter)</template></whereAttribute>";

            // Extra spaces and a trailing comment still match the template, with N'x' filling
            // @Parameter, and the violation moves to SuppressedViolations.
            var result = Analyze(Item("get", "login_name   =  UPPER(N'x') /* c */"), rule);
            Assert.False(result.HasVulnerability);
            Assert.Single(result.SuppressedViolations);

            // A column in place of @Parameter does not match.
            Assert.True(Analyze(Item("get", "login_name = UPPER(id)"), rule).HasVulnerability);
            // Lowercase upper with a plain 'x' is not matched either, so the violation stays.
            Assert.True(Analyze(Item("get", "login_name = upper('x')"), rule).HasVulnerability);
        }

        [Fact]
        public void ConditionInSuppression_AcceptsOnlyConstantLists()
        {
            var manager = Manager(Suppressions("<conditionInProperty><template>@ParametersList</template></conditionInProperty>"));

            // @ParametersList takes a list of constants, including N-strings and NULL. One column
            // name anywhere fails it, and the rule applies only to its own category.
            Assert.True(Suppressed(manager, ViolationCategories.ConditionInProperty, "'a', 2, N'c', NULL"));
            Assert.False(Suppressed(manager, ViolationCategories.ConditionInProperty, "'a', login_name"));
            Assert.False(Suppressed(manager, ViolationCategories.ConditionBetweenProperty, "'a'"));
        }

        [Fact]
        public void ConditionBetweenSuppression_MatchesTemplateTokens()
        {
            var manager = Manager(Suppressions("<conditionBetweenProperty><template>@Parameter AND @Parameter</template></conditionBetweenProperty>"));

            // Only constant AND constant matches; OR in place of AND, or a column, fails.
            Assert.True(Suppressed(manager, ViolationCategories.ConditionBetweenProperty, "1 AND 2.5"));
            Assert.False(Suppressed(manager, ViolationCategories.ConditionBetweenProperty, "1 OR 2"));
            Assert.False(Suppressed(manager, ViolationCategories.ConditionBetweenProperty, "1 AND id"));
        }

        [Fact]
        public void BadSuppressionSources_AreCollectedAsErrors_AndGoodOnesStillLoad()
        {
            // Four sources: an unclosed root, one with an unknown rule and an unparsable template,
            // a good one, and an empty string.
            var manager = Manager(
                "<itemAnalysis>",
                Suppressions("<unknownRule><template>x</template></unknownRule>", "<whereAttribute><template>a = = </template></whereAttribute>"),
                Suppressions("<conditionInProperty><template>@ParametersList</template></conditionInProperty>"),
                string.Empty);

            var errors = manager.Errors.ToList();
            // There are three errors in all, two of them checked by text, and the good source's
            // rule still applies.
            Assert.Equal(3, errors.Count);
            Assert.Contains("Unknown suppression rule: unknownRule", errors);
            Assert.Contains("Error occurred during parsing SQL violation suppression template: \"a = = \".", errors);
            Assert.True(Suppressed(manager, ViolationCategories.ConditionInProperty, "1"));
        }

        [Fact]
        public void FileProvider_LoadsOnlySuppressionFiles_FromTheFolder()
        {
            // A fresh folder under the temp path, so no other files are picked up.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "ItemAnalysis.Suppressions.Custom.xml"),
                    Suppressions("<conditionInProperty><template>@ParametersList</template></conditionInProperty>"));
                // A broken XML file under another name; Errors staying empty shows it was never
                // read.
                File.WriteAllText(Path.Combine(folder, "Other.xml"), "<broken");

                var suppressor = ItemSqlViolationSuppressor.CreateSuppressor(new FileBaseContentContentManagerProvider(folder));

                Assert.Empty(suppressor.Errors);
                var doc = new XmlDocument();
                doc.LoadXml("<c>'a'</c>");
                var context = new ViolationSuppressionContext(
                    new Violation(ViolationCategories.ConditionInProperty, "m", new ViolationLocation(doc.DocumentElement)), Item("get", null), new PropertyBag());
                Assert.True(suppressor.ShouldSuppressViolation(context));
            }
            finally
            {
                // Removes the folder and its files even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EmbeddedProvider_LoadsWithoutErrors()
        {
            // The suppression files shipped as embedded resources parse without errors.
            var suppressor = ItemSqlViolationSuppressor.CreateSuppressor(new EmbeddedResourceContentManagerProvider());

            Assert.Empty(suppressor.Errors);
        }

        [Fact]
        public void ColumnNames_AreCollectedOnce_AndParseErrorsThrowOnRequest()
        {
            var parser = new WhereClauseParser();

            // Table prefixes are dropped and each name kept once, sub-selects included. Here a.id
            // and b.id give id, and both name references give name, returned as id then name.
            Assert.Equal(new[] { "id", "name" }, parser.GetColumnNamesFromWhereClause("a.id = 1 AND b.id = 2 AND name IN (SELECT x.name FROM x)", true).ToArray());
            Assert.Empty(parser.GetColumnNamesFromWhereClause("id = = 1", false));
            // The flag decides how bad syntax is handled: false gives an empty result, true
            // throws.
            Assert.Throws<InvalidOperationException>(() => parser.GetColumnNamesFromWhereClause("id = = 1", true));
        }
    }
}

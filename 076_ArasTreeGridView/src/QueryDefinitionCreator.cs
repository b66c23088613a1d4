/*
 * Builds the query definition that one view run executes. It loads a fresh item from the AML of
 * the view's modified query definition, so edits here leave the view definition's item as it was.
 * Each start-condition entry then adds an id filter to its query item. Each entry's ids are and-ed
 * with that item's own filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using Aras.IOM;
using Aras.TreeGridView.Model;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Makes the query definition a view runs: a copy of the view's query definition in which the
    /// query items of the start condition keep only the selected ids.
    /// </summary>
    internal class QueryDefinitionCreator
    {
        private readonly Innovator _innovator;
        private readonly TreeGridViewDefinition _viewDefinition;

        internal QueryDefinitionCreator(Innovator innovator, TreeGridViewDefinition viewDefinition)
        {
            _innovator = innovator;
            _viewDefinition = viewDefinition;
        }

        internal Item CreateQueryDefinitionItem(GenerateViewArguments args)
        {
            Item queryDefinition = _innovator.newItem();
            queryDefinition.loadAML(_viewDefinition.QueryDefinition.ItemModified.node.OuterXml);
            // A null StartCondition changes no filters, and the copy is returned as loaded.
            foreach (KeyValuePair<string, string[]> startCondition in args.StartCondition ?? new Dictionary<string, string[]>())
            {
                // First throws InvalidOperationException when no query item has the key as its
                // ref_id.
                Item queryItem = Utilities.GetItemsList(queryDefinition.getRelationships("qry_QueryItem"))
                    .First(item => string.Equals(item.getProperty("ref_id"), startCondition.Key, StringComparison.Ordinal));
                // Ids are XML-escaped. For example, ["A","B"] gives <in><property
                // name="id"/><constant>A</constant><constant>B</constant></in>.
                string selectedIds = "<in><property name=\"id\"/>" + string.Concat(startCondition.Value.Select(id => "<constant>" + SecurityElement.Escape(id) + "</constant>")) + "</in>";
                string filter = queryItem.getProperty("filter_xml");
                XElement condition = string.IsNullOrEmpty(filter) ? null : XElement.Parse(filter);
                // The outer <condition> wrapper is removed and only its first child is kept, so
                // the new <and> is not nested inside a second wrapper.
                XElement ownCondition = condition?.Name.LocalName == "condition" ? condition.Elements().FirstOrDefault() : condition;
                // "<condition><eq>…</eq></condition>" becomes
                // "<condition><and><eq>…</eq><in>…</in></and></condition>"; an empty filter
                // becomes "<condition><in>…</in></condition>".
                queryItem.setProperty("filter_xml", "<condition>" + (ownCondition == null ? selectedIds : "<and>" + ownCondition + selectedIds + "</and>") + "</condition>");
            }

            return queryDefinition;
        }
    }
}

using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core.QueryBuilder.Utils;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// The model of the query definition which holds the whole query definition including all definition items and all relationships between them.
    /// The <c>&lt;query_definition/&gt;</c> element is the parent element of all query definition items. It holds the XML DOM definition tree in its <see cref="ItemModified"/> property.
    /// </summary>
    /// <example>
    /// The part of the Innovator <c>&lt;Item/&gt;</c> which is required for QueryDefinition's RefId property:
    /// <code>
    /// &lt;Item type="rb_TreeGridView" notify="com.aras.innovator.tgv.cui.treegridview.view_changed" gen_id="449BA18FFE3C4A61A559FF9C7481557C" id="3EE74F13E61148BC88DDDDC02210ED61" refid="3EE74F13E61148BC88DDDDC02210ED61"&gt;
    ///     &lt;source_id condition="like"&gt;3EE74F13E61148BC88DDDDC02210ED61&lt;/source_id&gt;
    ///     &lt;Relationships&gt;
    ///         &lt;Item type="rb_QueryDefinition" id="BB8CB15444EA483DA304C4181F954E06" action="edit"&gt;
    ///             &lt;ref_id condition="like"&gt;BB8CB15444EA483DA304C4181F954E06&lt;/ref_id&gt;
    ///         &lt;/Item&gt;  
    ///     &lt;/Relationships&gt;
    /// &lt;/Item&gt;
    /// </code>
    /// The part of the Innovator <c>&lt;Item/&gt;</c> which is required for <see cref="GetQueryItemFromDefinition(string)"/> to get a query item from the query definition:
    /// <code>
    /// &lt;query_definition refid="BB8CB15444EA483DA304C4181F954E06"&gt;
    ///     &lt;query_item type="rb_TreeGridQueryItem" id="1B315E7E74D841EEA2263B24CE71A9F4" alias="task" expansion="expand" reference_path="assigned_to" is_relationship="0"&gt;
    ///         &lt;name expansion="hide"&gt;Are Tasks&lt;/name&gt;
    ///     &lt;/query_item&gt;
    /// &lt;/query_definition&gt;
    /// </code>
    /// </example>
    public class QueryDefinition
    {
        /// <summary>
        /// Filled in by TreeGridViewDefinition.SetQueryDefinitionItem; until that runs,
        /// GetQueryItemFromDefinition has nothing to delegate to.
        /// </summary>
        internal QueryDefinitionInternal QueryDefinitionInternal { get; set; }

        /// <summary>
        /// The whole <c>&lt;query_definition/&gt;</c> Innovator item with its query definition items as related <c>&lt;query_item/&gt;</c> with the whole relationship chain in the returned Innovator item.
        /// </summary>
        public Item ItemModified { get; internal set; }

        /// <summary>
        /// A function to get a query item from <see cref="QueryDefinition"/> by specifying the query item's ref ID.
        /// </summary>
        /// <param name="queryItemRefId"> The ref ID of the query item you would like to get from the query definition.</param>
        /// <returns>The <see cref="Item"/> object of the query item with specified reference ID."</returns>
        public Item GetQueryItemFromDefinition(string queryItemRefId)
        {
            // Delegates the lookup to the internal definition built from ItemModified, so the
            // result always reflects the item set last through SetQueryDefinitionItem.
            return QueryDefinitionInternal.GetQueryItemFromDefinition(queryItemRefId);
        }
    }
}

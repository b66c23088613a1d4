/*
 * Reads a tree grid view and returns its rows as JSON. The view item is fetched with its
 * relationships, and a TreeGridViewDefinition is built from its columns, row definitions, row
 * references, local styles and query definition. The request's child elements become
 * GenerateViewArguments. TreeGridViewProcessor turns the definition and those arguments into a
 * root TreeRow. TreeGridRowsTransformer flattens the root's children into grid rows and collects
 * icon and query-builder path maps, and the three are serialized together. The JSON is always
 * written to the SOAP result, and it is also stored for OData under the request key when one is
 * given.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder.GetItemProxy;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.Core.QueryBuilder;
using Aras.Server.OData;
using Aras.TreeGridView.Model;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Aras.TreeGridView.GetTreeGridData
{
    /// <summary>
    /// The server method rb_GetTreeGridData, which 061's OData requests name: the rows of the tree grid
    /// view (rb_TreeGridView) of the request's id as JSON, read from its query definition. The request
    /// may hold the selected items that start the view (start_condition, ref ids and their item ids),
    /// the fetch count (fetch), the levels expanded (levels) and the offsets and rows of a "Show more"
    /// (offset_info, row_context_data), each as its JSON. An OData request's JSON is handed to 061
    /// under its odata_unique_request_key.
    /// </summary>
    internal class GetTreeGridData : IInternalMethod
    {
        /// <summary>
        /// Passed to TreeGridRowsTransformer.GetRows as the label for its show-more rows.
        /// </summary>
        private const string ShowMoreLabel = "Show more...";
        private readonly IServerConnection _serverConnection;
        private readonly ServerCoreObjects _serverCoreObjects;
        private readonly IGetItem _getItem;
        private readonly IQueryBuilder _queryBuilder;
        private readonly IErrorLookup _errorLookup;
        private readonly IGuidModule _guidModule;
        private readonly IContextState _contextState;
        private readonly IMethodEvaluator _methodEvaluator;
        private readonly IInnovatorVariables _variables;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IServerMethodTypeCompiler _methodTypeCompiler;

        public GetTreeGridData(IServerConnection serverConnection, ServerCoreObjects serverCoreObjects, IGetItem getItem, IQueryBuilder queryBuilder, IErrorLookup errorLookup,
            IGuidModule guidModule, IContextState contextState, IMethodEvaluator methodEvaluator, IInnovatorVariables variables, ILoggerFactory loggerFactory,
            IServerMethodTypeCompiler methodTypeCompiler)
        {
            _serverConnection = serverConnection;
            _serverCoreObjects = serverCoreObjects;
            _getItem = getItem;
            _queryBuilder = queryBuilder;
            _errorLookup = errorLookup;
            _guidModule = guidModule;
            _contextState = contextState;
            _methodEvaluator = methodEvaluator;
            _variables = variables;
            _loggerFactory = loggerFactory;
            _methodTypeCompiler = methodTypeCompiler;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement request = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            Innovator innovator = IomFactory.CreateInnovator(_serverConnection);
            Item view = innovator.newItem("rb_TreeGridView", "get");
            view.setID(request.GetAttribute("id"));
            // levels="2" brings back the view's relationships and their related items in one
            // request, so Relationships below reads them without further queries.
            view.setAttribute("levels", "2");
            view = view.apply();
            // A missing or unreadable view comes back as an error item; it is rethrown so the
            // caller receives its error string.
            if (view.isError())
            {
                throw new InnovatorServerException(view.getErrorString());
            }

            var viewDefinition = new TreeGridViewDefinition(view.getProperty("name"),
                Relationships(view, ColumnDefinition.ItemTypeName).Select(item => new ColumnDefinition(item)).ToList(),
                Relationships(view, TreeRowDefinition.ItemTypeName).Select(item => new TreeRowDefinition(item)).ToList(),
                Relationships(view, TreeRowReference.ItemTypeName).Select(item => new TreeRowReference(item)).ToList(),
                Relationships(view, LocalStyle.ItemTypeName).Select(item => new LocalStyle(item)).ToList());
            // The query definition is looked up by the id in the view's query_definition property
            // and attached to the definition before processing, which needs it.
            viewDefinition.SetQueryDefinitionItem(_queryBuilder.GetQueryDefinition(view.getProperty("query_definition")), _errorLookup);

            var args = new GenerateViewArguments
            {
                Innovator = innovator,
                StartCondition = FromJson<Dictionary<string, string[]>>(request, "start_condition"),
                ShowMoreOffsetInfo = FromJson<ShowMoreOffsetInfo>(request, "offset_info"),
                RowContextData = FromJson<RowContextData>(request, "row_context_data"),
                CurrentFetch = int.TryParse(request.SelectSingleNode("fetch")?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int fetch) ? fetch : null,
                LevelsToExpand = int.TryParse(request.SelectSingleNode("levels")?.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out int levels) ? levels : 0,
            };
            var processor = new TreeGridViewProcessor(innovator, _serverCoreObjects, _getItem, _serverConnection, _errorLookup, _guidModule, _contextState,
                _methodEvaluator, _variables, _loggerFactory, _methodTypeCompiler);
            TreeRow rootRow = processor.ProcessTreeGridViewDefinition(args, viewDefinition, null);

            // SkipRowsCount exists only when offset_info was sent, so a first load passes null.
            var transformer = new TreeGridRowsTransformer(args.ShowMoreOffsetInfo?.SkipRowsCount);
            // Only the root's children become grid rows; the root itself is passed only as their
            // parent.
            List<GridRowJson> rows = transformer.GetRows(rootRow.ChildRows, rootRow, args.CurrentFetch, ShowMoreLabel, args.LevelsToExpand);
            // The anonymous object serializes to the keys rows, iconPathByKey and qbPathByKey.
            string json = JsonConvert.SerializeObject(new { rows, iconPathByKey = transformer.IconPathByKey, qbPathByKey = transformer.QbPathByKey });
            string requestKey = request.GetAttribute("odata_unique_request_key");
            // GetAttribute returns an empty string for a missing attribute, so requests without a
            // key store nothing.
            if (!string.IsNullOrEmpty(requestKey))
            {
                // The indexer overwrites any JSON already stored under the same key.
                ODataRequestController.GetTreeGridDataConcurrentDictionary[requestKey] = json;
            }

            Soap.MakeBordersImplementation(outDom).InnerText = json;
        }

        /// <summary>
        /// Returns the view's relationships of one item type as a sequence; they are already loaded
        /// by the levels="2" get.
        /// </summary>
        private static IEnumerable<Item> Relationships(Item view, string itemTypeName) => Utilities.GetItemsList(view.getRelationships(itemTypeName));

        private static T FromJson<T>(XmlElement request, string propertyName)
        {
            // A missing element or empty text yields default, which is null for the reference
            // types used here. For example, no start_condition gives a null StartCondition, and
            // QueryDefinitionCreator treats that as no start condition. Malformed JSON throws from
            // JsonConvert.
            string json = request.SelectSingleNode(propertyName)?.InnerText;
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }
    }
}

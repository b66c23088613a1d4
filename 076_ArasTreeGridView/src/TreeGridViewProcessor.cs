using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.MethodInvocation.Compilers;
using Aras.Server.DirectedGraph;
using Aras.Server.OData;
using Aras.TreeGridView.Model;
using Microsoft.Extensions.Logging;
using IGetItem = Aras.QueryBuilder.IGetItem;
using QueryDefinition = Aras.QueryBuilder.QueryDefinition;

namespace Aras.TreeGridView
{
    /// <summary>
    /// Keeps the current view definition in a field between calls, so a single instance must not
    /// process two views at the same time.
    /// </summary>
    internal class TreeGridViewProcessor : ITreeGridViewProcessor
    {
        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;
        private readonly IContextState _contextState;
        private readonly QueryBuilderExecuteMethod _executeMethod;
        private TreeGridViewDefinition _viewDefinition;
        private readonly IInnovatorVariables _innovatorVariables;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IServerMethodTypeCompiler _methodTypeCompiler;
        public PathManager PathManager { get; }

        private const string MaxFetchItemsCountVariableName = "tgv_MaxFetchItemsCount";
        internal const int UnlimitedFetch = -2;

        internal TreeGridViewProcessor(
            Innovator innovator,
            QueryBuilder.GetItemProxy.ServerCoreObjects serverCoreObjects,
            Aras.Server.Core.Abstractions.Internal.IGetItem getItem,
            IServerConnection serverConnection,
            IErrorLookup errorLookup,
            IGuidModule guidModule,
            IContextState contextState,
            IMethodEvaluator methodEvaluator,
            IInnovatorVariables innovatorVariables,
            ILoggerFactory loggerFactory,
            IServerMethodTypeCompiler methodTypeCompiler)
        {
            _innovator = innovator;
            _errorLookup = errorLookup;
            _contextState = contextState;
            _innovatorVariables = innovatorVariables;

            _loggerFactory = loggerFactory;
            _methodTypeCompiler = methodTypeCompiler;
            _executeMethod = new QueryBuilderExecuteMethod(
                _errorLookup,
                serverConnection,
                guidModule,
                getItem,
                serverCoreObjects.DbInnDatabase,
                serverCoreObjects.CacheItemType,
                serverCoreObjects.CacheProperties,
                serverCoreObjects.I18NHelper,
                serverCoreObjects.Permissions,
                serverCoreObjects.XProperties,
                methodEvaluator,
                _innovatorVariables,
                _loggerFactory);

            // Read once, when the processor is constructed; it defaults to 1,000,000 when the
            // variable is not set. Text that is not a number makes int.Parse throw and
            // construction fails.
            var maxFetchCount = int.Parse(_innovatorVariables
                .GetVariableValue(MaxFetchItemsCountVariableName, 1_000_000.ToString()), CultureInfo.InvariantCulture);
            PathManager = new PathManager(_errorLookup, maxFetchCount);
            loggerFactory.CreateLogger<TreeGridViewProcessor>().LogDebug("maxFetchItemsCount: {MaxFetchItemsCount}", maxFetchCount);
        }

        /// <summary>
        /// This public method requests the view configuration, generates query definition and process the query execution to get results.
        /// </summary>
        /// <param name="args">The arguments which describe the actions to be done using the resolver.</param>
        /// <param name="viewDefinition">Configuration for the view.</param>
        /// <param name="getItemQueryBuilder">Transient QueryBuilder in order to generate different query to retrieve extra properties.</param>
        /// <returns>Root <see cref="TreeRow"/> object with its <see cref="TreeRow.ChildRows"/>.</returns>
        public TreeRow ProcessTreeGridViewDefinition(GenerateViewArguments args, TreeGridViewDefinition viewDefinition, IGetItem getItemQueryBuilder)
        {
            // Stored in a field because the helper methods below read it instead of taking it as a
            // parameter.
            _viewDefinition = viewDefinition;

            return MakeRequestToQbAndHandleResults(args, getItemQueryBuilder);
        }

        /// <summary>
        /// The private method which encapsulates the query builder query execution to get results as TreeRow objects.
        /// </summary>
        /// <remarks> This method consist of parts which create query definition and process main actions with it. </remarks>
        /// <param name="args">The arguments which describe the actions to be done using the query builder.</param>
        /// <param name="getItemQueryBuilder">Transient QueryBuilder in order to generate different query to retrieve extra properties.</param>
        /// <returns>Root <see cref="TreeRow"/> object with its <see cref="TreeRow.ChildRows"/>.</returns>
        private TreeRow MakeRequestToQbAndHandleResults(GenerateViewArguments args, IGetItem getItemQueryBuilder)
        {
            var qdCreator = new QueryDefinitionCreator(_innovator, _viewDefinition);
            // The query definition item has to exist before the formatter is parsed, because the
            // parse reads the view's QueryDefinition.ItemModified.
            Item qboItem = qdCreator.CreateQueryDefinitionItem(args);

            var variables = new VariableStorage();

            var flatXml = CreateQueryDefinitionFormatter(variables, getItemQueryBuilder, args);
            // Execute fills flatXml while it runs; the tree rows are read from it only afterwards.
            _executeMethod.Execute(qboItem, resultElement: null, flatXml, variables, eventData: null,
                _innovatorVariables);

            var treeRows = flatXml.RootTreeRow.ChildRows;

            // Cells are formatted only after the whole result tree exists, so builders can see the
            // complete rows.
            ProcessTreeRows(new QueryDefinitionResultFormatter(_viewDefinition, _innovator, _errorLookup,
                _contextState, _methodTypeCompiler), treeRows);
            return flatXml.RootTreeRow;
        }

        /// <summary>
        /// Processes the given tree rows and, recursively, all their child rows with the result formatter.
        /// </summary>
        /// <param name="resultFormatter">The formatter which fills the cells of each tree row.</param>
        /// <param name="treeRows">The tree rows to be processed.</param>
        private static void ProcessTreeRows(QueryDefinitionResultFormatter resultFormatter, IEnumerable<TreeRow> treeRows)
        {
            // Depth-first: each parent is formatted before its children. Recursion depth equals
            // the tree depth.
            foreach (TreeRow treeRow in treeRows)
            {
                resultFormatter.ProcessTreeRow(treeRow);
                ProcessTreeRows(resultFormatter, treeRow.ChildRows);
            }
        }

        /// <summary>
        /// The method which maps QD xml with Query builder's <see cref="BaseFormatter"/>.
        /// </summary>
        /// <param name="variables">Innovator variables as sort of a context of the query builder</param>
        /// <param name="getItemQueryBuilder">Transient QueryBuilder in order to generate different query to retrieve extra properties.</param>
        /// <param name="args">The arguments which describe the actions to be done using the query builder.</param>
        /// <returns>The <see cref="TgvFlatXml"/> object which holds all created definition for generating SQL query to be executed by OData</returns>
        /// <exception cref="XmlException"> <see cref="TreeGridViewQueryItemProcessor"/> throws this exception in case there was an error while parsing <see cref="QueryDefinition.ItemModified"/> xml string.</exception>
        /// <exception cref="TooLongPathException"> <see cref="PathManager"/> throws this exception in case if the path is too long.</exception>
        private TgvFlatXml CreateQueryDefinitionFormatter(VariableStorage variables, IGetItem getItemQueryBuilder, GenerateViewArguments args)
        {
            // Without a caller-supplied query builder, a new one is created from the same
            // variables that Execute uses.
            getItemQueryBuilder ??= _executeMethod.CreateGetItem(variables, out _);

            TgvFlatXmlHelper formatterHelper = new TgvFlatXmlHelper(_viewDefinition, args.CurrentFetch, args.LevelsToExpand, PathManager, args.ShowMoreOffsetInfo, args.RowContextData, _loggerFactory);
            var tgvFlatXml = new TgvFlatXml(new Graph<int, FlatXmlItem, FlatXmlEdge>(), new FlatXmlIdCreator(FlatXmlKeyProperties.Id), getItemQueryBuilder, formatterHelper);

            QueryDefinition queryDefinition = _executeMethod.ParseQueryDefinitionItem(_viewDefinition.QueryDefinition.ItemModified, tgvFlatXml);
            // Must be set after parsing, because the helper needs the parsed definition that the
            // parse itself produces.
            formatterHelper.QueryDefinition = queryDefinition;

            return tgvFlatXml;
        }
    }
}

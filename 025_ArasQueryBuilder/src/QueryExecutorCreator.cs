/*
 * QueryExecutorCreator wires one query execution: each Create call builds its own CacheProperties
 * wrapper, VariableStorage, GetItemInternal copy, GetItem, DataModelFormatter, QueryExecutor and
 * parser. It hands back the formatter, parser and resolved constants provider through out
 * parameters. QueryResultItem holds one node of a query result tree: its XML element, query item,
 * execution path, key values and children. VariableStorage is a string-keyed bag of values shared
 * by one executor's parts, seeded with an empty ExecutionPathVariable.
 */
using System.Collections.Generic;
using Aras.QueryBuilder.Formatters;
using Aras.QueryBuilder.Formatters.Converters;
using Aras.QueryBuilder.GetItemProxy;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.Extensions.Logging;
using Aras.Server.Core.QueryBuilder;

namespace Aras.QueryBuilder
{
	internal class QueryExecutorCreator : IQueryExecutorCreator<QueryBuilderNode>
	{
		private readonly ICacheItemType _cacheItemType;
		private readonly ILoggerFactory _loggerFactory;
		private readonly IInnovatorVariables _variables;
		private readonly GetItemInternal _getItemInternal;
		private readonly ServerCoreObjects _serverCoreObjects;
		private readonly Innovator _innovator;
	    private readonly IGuidModule _guidModule;
	    private readonly IErrorLookup _errorLookup;
	    private readonly IMethodEvaluator _methodEvaluator;

        public QueryExecutorCreator(ICacheItemType cacheItemType,
			ILoggerFactory loggerFactory,
			IInnovatorVariables variables,
			GetItemInternal getItemInternal,
			ServerCoreObjects serverCoreObjects,
			IServerConnection serverConnection,
			IGuidModule guidModule,
			IErrorLookup errorLookup, 
			IMethodEvaluator methodEvaluator)
		{
			_cacheItemType = cacheItemType;
			_loggerFactory = loggerFactory;
			_variables = variables;
			_getItemInternal = getItemInternal;
			_serverCoreObjects = serverCoreObjects;
		    _guidModule = guidModule;
		    _errorLookup = errorLookup;
		    _methodEvaluator = methodEvaluator;
			// One Innovator is created per creator and shared by every Create call.
			_innovator = new Innovator(serverConnection);
		}

		public IQueryExecutor Create(out IFormatterResultProvider<QueryBuilderNode> formatter, out QueryDefinitionParser parser, out IResolvedConstantsProvider resolvedConstantsProvider)
		{
			// Each call gets its own wrapper and storage, so aggregate properties and variables
			// from one executor are not seen by another.
			var cacheProperties = new CacheProperties(_serverCoreObjects.CacheProperties);
			var variableStorage = new VariableStorage();
			var getItemInternal = _getItemInternal.ShallowCopy(cacheProperties);
			var getItem = new GetItem(_innovator, getItemInternal, cacheProperties, _serverCoreObjects, variableStorage, _variables, _loggerFactory, false);

			resolvedConstantsProvider = new ResolvedConstantsProvider();

            // The formatter gets the same GetItem, and through it the same wrapper, that the
            // parser's property provider uses below.
            formatter = new DataModelFormatter(new Aras.Server.DirectedGraph.Graph<int, QueryBuilderNode, QueryBuilderEdge>(),new FlatXmlIdCreator(resolvedConstantsProvider), getItem, _errorLookup);

			// The out parameter is typed as an interface, so it is cast back to BaseFormatter; a
			// formatter not derived from it would make this cast throw InvalidCastException.
			IQueryExecutor queryExecutor = new QueryExecutor(_cacheItemType,
				(BaseFormatter)formatter,
				variableStorage,
				_loggerFactory,
				_variables);

			// Uses the same cacheProperties, so aggregate properties added to the wrapper are
			// visible when the query definition is parsed.
			var propertyInfoPropertiesProvider = new PropertyInfoPropertiesProvider(cacheProperties,
			    _guidModule,
			    _errorLookup,
			    _serverCoreObjects.XProperties,
			    ((BaseFormatter)formatter).GetSpecificProperties());

			// The evaluator receives the per-call GetItemInternal copy, not the creator's
			// original.
			parser = new QueryDefinitionParserExtended(propertyInfoPropertiesProvider, new OnBeforeExecuteEvaluator(_methodEvaluator, getItemInternal));

			return queryExecutor;
		}
	}

    internal class QueryResultItem
    {
        public readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, string> KeyPropertyValueByName;
		public readonly QueryItem QueryItem;
		public readonly ICollection<QueryResultItem> ChildItems;
        public readonly ExecutionPathVariable ExecutionPath;
        
        public QueryResultItem(System.Xml.XmlElement item, QueryItem queryItem, ExecutionPathVariable executionPath, System.Collections.ObjectModel.ReadOnlyDictionary<string, string> keyPropertyValueByName)
        {
            ItemContainer = item;
            QueryItem = queryItem;
            ExecutionPath = executionPath;
			KeyPropertyValueByName = keyPropertyValueByName;
            // Children start empty and are added through the collection after construction.
            ChildItems = new List<QueryResultItem>();
        }

        /// <summary>
        /// Unlike the readonly fields, the element can be replaced after construction.
        /// </summary>
        public System.Xml.XmlElement ItemContainer { get; set; } // Element that contains all properties of item
    }

    internal class VariableStorage
    {
        internal const string ExecutionPath = "ExecutionPath";
        internal const string ParentKeysProvider = "ParentKeysProvider";
        internal const string ExternalQueryDataInfo = "ExternalQueryDataInfo";
        /// <summary>
        /// ExecutionPath is present from the start, so AggregatePropertySqlHelper can read it
        /// before anyone sets it.
        /// </summary>
        private readonly IDictionary<string, object> _variables = new Dictionary<string, object>
        {
            {ExecutionPath, new ExecutionPathVariable() }
        };

        internal T GetVariable<T>(string variableName)
        {
            // A missing name returns default(T); a stored value of another type makes the cast
            // throw InvalidCastException.
            if (_variables.TryGetValue(variableName, out var value))
            {
                return (T) value;
            }
            return default(T);
        }
        internal void SetVariable<T>(string variableName, T value)
        {
            // Overwrites any existing value under the same name.
            _variables[variableName] = value;
        }
    }
}

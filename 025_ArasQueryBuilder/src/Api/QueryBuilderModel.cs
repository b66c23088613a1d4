using System.Collections.Generic;
using Aras.IOM;
using Aras.Server.DirectedGraph;

#nullable enable
namespace Aras.Server.Core.QueryBuilder
{
	/// <summary>
	/// Runs a query definition item and answers with its root nodes; the rest is reached through
	/// the graph the nodes belong to.
	/// </summary>
	internal interface IQueryBuilder
	{
		IEnumerable<QueryBuilderNode> ExecuteQueryDefinition(Item queryDefinition);

		Item GetQueryDefinition(string id);
	}

	/// <summary>The query item a node was read for, shared by all nodes of that query item.</summary>
	internal sealed class QueryItem
	{
		internal QueryItem(string refId, string alias, string itemTypeId)
		{
			RefId = refId;
			Alias = alias;
			ItemTypeId = itemTypeId;
		}

		public string RefId { get; }

		public string Alias { get; }

		public string ItemTypeId { get; }
	}

	/// <summary>The selected property values of one result item, with their keyed names.</summary>
	internal interface IQueryBuilderItemPropertiesContainer
	{
		string Alias { get; }

		string? GetPropertyValue(string name);

		string? GetPropertyKeyedName(string name);
	}

	internal sealed class QueryBuilderItemPropertiesContainer : IQueryBuilderItemPropertiesContainer
	{
		private readonly Dictionary<string, string?> _values = new Dictionary<string, string?>();
		private readonly Dictionary<string, string?> _keyedNames = new Dictionary<string, string?>();
		private readonly string _specialPropertiesErrorMessage;

		internal QueryBuilderItemPropertiesContainer(string alias, string specialPropertiesErrorMessage)
		{
			Alias = alias;
			_specialPropertiesErrorMessage = specialPropertiesErrorMessage;
		}

		public string Alias { get; }

		internal void SetPropertyValue(string name, string? value) => _values[name] = value;

		internal void SetPropertyKeyedName(string name, string? keyedName) => _keyedNames[name] = keyedName;

		/// <summary>A property the query did not select (such as a reference's path or ref id) is refused.</summary>
		public string? GetPropertyValue(string name) =>
			_values.TryGetValue(name, out var value) ? value : throw new InvalidOperationException(_specialPropertiesErrorMessage);

		public string? GetPropertyKeyedName(string name) =>
			_keyedNames.TryGetValue(name, out var keyedName) ? keyedName : throw new InvalidOperationException(_specialPropertiesErrorMessage);
	}

	/// <summary>One result item in the graph of a query definition's answer.</summary>
	internal sealed class QueryBuilderNode : IGraphNode<int>
	{
		private readonly IGraph<int, QueryBuilderNode, QueryBuilderEdge> _graph;

		internal QueryBuilderNode(string id, QueryItem queryItem, IQueryBuilderItemPropertiesContainer properties, int key, IGraph<int, QueryBuilderNode, QueryBuilderEdge> graph)
		{
			Id = id;
			QueryItem = queryItem;
			Properties = properties;
			Key = key;
			_graph = graph;
		}

		public string Id { get; }

		public QueryItem QueryItem { get; }

		public IQueryBuilderItemPropertiesContainer Properties { get; }

		public int Key { get; }

		/// <summary>The references that leave this item.</summary>
		public IEnumerable<QueryBuilderEdge> OutgoingEdges => _graph.GetEdgesByParentKey(Key);
	}

	/// <summary>A reference between two result items, labelled by the query reference's ref id.</summary>
	internal sealed class QueryBuilderEdge : IGraphEdge<int>, IConcatableGraphEdge<int, QueryBuilderEdge>
	{
		private readonly IGraph<int, QueryBuilderNode, QueryBuilderEdge> _graph;

		internal QueryBuilderEdge(int parentKey, int childKey, string? referenceRefId, IGraph<int, QueryBuilderNode, QueryBuilderEdge> graph)
		{
			ParentKey = parentKey;
			ChildKey = childKey;
			ReferenceRefId = referenceRefId;
			_graph = graph;
		}

		public int ParentKey { get; }

		public int ChildKey { get; }

		public string? ReferenceRefId { get; }

		public QueryBuilderNode Child => _graph.GetNode(ChildKey);

		/// <summary>For incoming A to B and this B to C, the result is A to C, keeping this edge's label.</summary>
		QueryBuilderEdge IConcatableGraphEdge<int, QueryBuilderEdge>.ConcatWithIncomingEdge(QueryBuilderEdge incomingEdge) =>
			new QueryBuilderEdge(incomingEdge.ParentKey, ChildKey, ReferenceRefId, _graph);

		QueryBuilderEdge IConcatableGraphEdge<int, QueryBuilderEdge>.ConcatWithOutcomingEdge(QueryBuilderEdge outcomingEdge) =>
			new QueryBuilderEdge(ParentKey, outcomingEdge.ChildKey, outcomingEdge.ReferenceRefId, _graph);
	}
}

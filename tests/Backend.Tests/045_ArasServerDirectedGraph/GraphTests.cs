/*
 * This test checks that removing a directed-graph node splices its edges into parent-to-child
 * edges. A splice that would repeat an edge already joining that parent and child is not added
 * again. The test's Edge type supplies the splice: each concat keeps one end of the current edge
 * and takes the other end from its neighbour. Nodes carry only an integer key.
 */
using System.Linq;
using Aras.Server.DirectedGraph;
using Xunit;

namespace Backend.Tests.DirectedGraph
{
    public class GraphTests
    {
        private sealed class Node : IGraphNode<int>
        {
            public Node(int key) => Key = key;

            public int Key { get; }
        }

        private sealed class Edge : IGraphEdge<int>, IConcatableGraphEdge<int, Edge>
        {
            public Edge(int parentKey, int childKey)
            {
                ParentKey = parentKey;
                ChildKey = childKey;
            }

            public int ParentKey { get; }

            public int ChildKey { get; }

            /// <summary>
            /// For example, removing node 2: edge 2-&gt;3 joined with its incoming 1-&gt;2 gives
            /// 1-&gt;3.
            /// </summary>
            public Edge ConcatWithIncomingEdge(Edge incomingEdge) => new Edge(incomingEdge.ParentKey, ChildKey);

            public Edge ConcatWithOutcomingEdge(Edge outcomingEdge) => new Edge(ParentKey, outcomingEdge.ChildKey);
        }

        [Fact]
        public void RemoveNode_JoinsItsEdgesAndKeepsAnEdgeThatAlreadyJoinsParentAndChild()
        {
            // 1 -> 2 -> 3 and 1 -> 3; removing 2 leaves 1 -> 3 once.
            var graph = new Graph<int, Node, Edge>();
            var nodes = Enumerable.Range(1, 3).Select(key => new Node(key)).ToArray();
            foreach (var node in nodes)
            {
                graph.AddNode(node);
            }
            graph.AddEdge(new Edge(1, 2));
            graph.AddEdge(new Edge(2, 3));
            graph.AddEdge(new Edge(1, 3));

            // nodes[1] has key 2 because the keys start at 1.
            graph.RemoveNode(nodes[1]);

            Assert.False(graph.HasNode(2));
            // The spliced 1->3 matches the existing one, so node 1 still has a single outgoing
            // edge.
            Assert.Equal(new[] { 3 }, graph.GetEdgesByParentKey(1).Select(edge => edge.ChildKey));
            Assert.Equal(new[] { 1 }, graph.GetEdgesByChildKey(3).Select(edge => edge.ParentKey));
            Assert.Empty(graph.GetEdgesByChildKey(2));
        }
    }
}

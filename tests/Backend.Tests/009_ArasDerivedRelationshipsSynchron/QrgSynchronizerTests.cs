/*
 * Unit-tests the query-result-graph synchronizer on an in-memory graph. GraphLoader stands in for
 * the data loader: it holds the edges, the root ids stored per node, and a log of every load call
 * with its lock mode. A scenario queues the affected items once with true, changes the edges,
 * queues them again with false, then reads from Execute the (item, root) rows to add and to
 * delete. The last two tests check the node creator's cache and the process queue's merging on
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Xunit;

namespace Backend.Tests.DerivedRelationshipsSynchronization
{
    public class QrgSynchronizerTests
    {
        // In-memory graph: query item "D" holds the roots (departures), a root is its own
        // predecessor, and stored root sets stand for the saved relationship records.
        private class GraphLoader : IQrgDataLoader
        {
            /// <summary>
            /// Edges are directed From to To. Stored maps a non-root node to the root ids saved for
            /// it; a node missing from Stored has none.
            /// </summary>
            internal readonly List<(QualifiedItem From, QualifiedItem To)> Edges = new List<(QualifiedItem, QualifiedItem)>();
            internal readonly Dictionary<QualifiedItem, string[]> Stored = new Dictionary<QualifiedItem, string[]>();
            /// <summary>
            /// Each loader entry point records one entry per batch, so tests can assert which lock
            /// mode each call used.
            /// </summary>
            internal readonly List<(string Call, QrgLockMode Mode)> Calls = new List<(string, QrgLockMode)>();

            /// <summary>
            /// A root's root set is its own item id. Any other node reads Stored, defaulting to an
            /// empty array.
            /// </summary>
            private QrgNodeBase Node(QualifiedItem qi, QrgLockMode mode) =>
                new QrgNodeBase(qi, IsRoot(qi.QueryItemId) ? new[] { qi.ItemId } : Stored.TryGetValue(qi, out var ids) ? ids : new string[0], mode);

            private IEnumerable<QrgNodeBase> Nodes(string call, IEnumerable<ItemInfo> items, QrgLockMode mode)
            {
                Calls.Add((call, mode));
                // ToList builds the nodes now, at the requested lock mode, instead of on later
                // enumeration.
                return items.Select(i => Node(new QualifiedItem(i.ItemId, i.ItemTypeId), mode)).ToList();
            }

            /// <summary>
            /// Maps each requested node to its neighbours at the requested lock mode. Successors
            /// follow edges from the node; predecessors follow edges into it. ToDictionary throws
            /// if the same node is requested twice.
            /// </summary>
            private Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> Links(string call, IEnumerable<QualifiedItem> nodes, QrgLockMode mode, bool predecessors)
            {
                Calls.Add((call, mode));
                return nodes.ToDictionary(n => n, n => (IEnumerable<QrgNodeBase>)(predecessors && IsRoot(n.QueryItemId)
                    ? new[] { Node(n, mode) }
                    : Edges.Where(e => (predecessors ? e.To : e.From) == n).Select(e => Node(predecessors ? e.From : e.To, mode)).ToList()));
            }

            public IEnumerable<QrgNodeBase> GetNodes(IEnumerable<QualifiedItem> items, QrgLockMode lockMode)
            {
                Calls.Add(("GetNodes", lockMode));
                return items.Select(i => Node(i, lockMode)).ToList();
            }

            /// <summary>
            /// Only query item id D counts as a root.
            /// </summary>
            public bool IsRoot(string queryItemId) => queryItemId == "D";
            public IEnumerable<QrgNodeBase> GetExistingNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode) => Nodes("GetExistingNodes", items, lockMode);
            public IEnumerable<QrgNodeBase> GetCandidateNodes(IEnumerable<ItemInfo> items, QrgLockMode lockMode) => Nodes("GetCandidateNodes", items, lockMode);
            public Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetSuccessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode) => Links("GetSuccessors", nodes, lockMode, false);
            public Dictionary<QualifiedItem, IEnumerable<QrgNodeBase>> GetPredecessors(IEnumerable<QualifiedItem> nodes, QrgLockMode lockMode) => Links("GetPredecessors", nodes, lockMode, true);
        }

        private class NoLogger : IQrgLogger
        {
            public void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment) { }
            public void LogNodesToProcessQueue(IEnumerable<QrgNode> nodesToProcessQueue, string comment) { }
            public void LogQrgNodes(IEnumerable<QrgNode> qrgNodes, string comment) { }
        }

        private static readonly QualifiedItem D1 = new QualifiedItem("D1", "D");
        private static readonly QualifiedItem A1 = new QualifiedItem("A1", "A");
        private static readonly QualifiedItem B1 = new QualifiedItem("B1", "B");

        /// <summary>
        /// ItemInfo carries the query item id in ItemTypeId, and Nodes turns it back the same way,
        /// so the two conversions must stay in step.
        /// </summary>
        private static ItemInfo Info(QualifiedItem qi) => new ItemInfo { ItemId = qi.ItemId, ItemTypeId = qi.QueryItemId };

        // Wired the way the derived relationships part builds it: one working set and one locking
        // behavior shared by creator, processor and synchronizer.
        private static QrgSynchronizer Create(GraphLoader loader, IQrgLockingBehavior locking)
        {
            var workingSet = new QrgWorkingSet();
            var creator = new QrgNodeCreator(workingSet, loader);
            // The processor gets the same locking and creator, and the logger is created lazily
            // and discards everything.
            return new QrgSynchronizer(workingSet, loader, locking, new QrgNodesToProcessDict(), creator,
                new QrgNodeProcessor(locking, creator), new Lazy<IQrgLogger>(() => new NoLogger()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewLinkAddsRootUnderEachOperationsLockMode(bool strict)
        {
            // Strict locking is expected to load queued work Exclusive and predecessor unions
            // Shared. DbNative leaves every call at Default.
            var (queueMode, unionMode) = strict ? (QrgLockMode.Exclusive, QrgLockMode.Shared) : (QrgLockMode.Default, QrgLockMode.Default);
            var loader = new GraphLoader();
            var sync = Create(loader, strict ? new QrgLockingBehaviorStrict() : new QrgLockingBehaviorDbNative());

            // Before: D1 alone. After: edge D1 to A1, with A1 queued. So A1 gains root D1 and
            // nothing is deleted.
            sync.AddToProcessList(new[] { Info(D1) }, true);
            loader.Edges.Add((D1, A1));
            sync.AddToProcessList(new[] { Info(A1) }, false);
            var result = sync.Execute();

            var added = Assert.Single(result.UnidrInfosToAdd);
            Assert.Equal((A1, "D1"), (added.QualifiedItem, added.RootId));
            Assert.Empty(result.UnidrInfosToDelete);
            // Every call except GetPredecessors uses the queue mode. GetPredecessors must occur at
            // least once, and always in the union mode.
            Assert.All(loader.Calls.Where(c => c.Call != "GetPredecessors"), c => Assert.Equal(queueMode, c.Mode));
            Assert.Contains(("GetPredecessors", unionMode), loader.Calls);
            Assert.All(loader.Calls.Where(c => c.Call == "GetPredecessors"), c => Assert.Equal(unionMode, c.Mode));
        }

        [Fact]
        public void RemovedLinkDeletesRootDownTheChain()
        {
            var loader = new GraphLoader();
            // Chain D1 to A1 to B1, with both A1 and B1 stored under root D1.
            loader.Edges.Add((D1, A1));
            loader.Edges.Add((A1, B1));
            loader.Stored[A1] = new[] { "D1" };
            loader.Stored[B1] = new[] { "D1" };
            var sync = Create(loader, new QrgLockingBehaviorStrict());

            sync.AddToProcessList(new[] { Info(D1) }, true);
            // Cutting D1 to A1 must delete root D1 from A1 and also from B1 further down, although
            // only D1 is queued.
            loader.Edges.Remove((D1, A1));
            sync.AddToProcessList(new[] { Info(D1) }, false);
            var result = sync.Execute();

            Assert.Empty(result.UnidrInfosToAdd);
            Assert.Equal(new[] { ("A1", "D1"), ("B1", "D1") },
                result.UnidrInfosToDelete.Select(u => (u.QualifiedItem.ItemId, u.RootId)).OrderBy(u => u.ItemId));
        }

        [Fact]
        public void SharedSuccessorQueuedIncrementallyIsRebuiltWhenAnotherPredecessorLosesRoots()
        {
            var d2 = new QualifiedItem("D2", "D");
            var d3 = new QualifiedItem("D3", "D");
            var s1 = new QualifiedItem("S1", "S");
            var loader = new GraphLoader();
            // Before: D1 feeds A1, D2 and D3 feed B1, and A1 and B1 both feed S1.
            loader.Edges.AddRange(new[] { (D1, A1), (d2, B1), (d3, B1), (A1, s1), (B1, s1) });
            loader.Stored[A1] = new[] { "D1" };
            loader.Stored[B1] = new[] { "D2", "D3" };
            loader.Stored[s1] = new[] { "D1", "D2", "D3" };
            var sync = Create(loader, new QrgLockingBehaviorStrict());

            sync.AddToProcessList(new[] { Info(d2), Info(d3) }, true);
            // After: D2 also feeds A1 and D3 no longer feeds B1. A1 gains D2 and B1 loses D3. S1
            // still reaches D1 and D2 but loses D3. S1 gets no add, because D2 was already stored
            // for it, but it must be fully recalculated to drop D3.
            loader.Edges.Add((d2, A1));
            loader.Edges.Remove((d3, B1));
            sync.AddToProcessList(new[] { Info(d2), Info(d3) }, false);
            var result = sync.Execute();

            Assert.Equal(new[] { ("A1", "D2") }, result.UnidrInfosToAdd.Select(u => (u.QualifiedItem.ItemId, u.RootId)));
            Assert.Equal(new[] { ("B1", "D3"), ("S1", "D3") },
                result.UnidrInfosToDelete.Select(u => (u.QualifiedItem.ItemId, u.RootId)).OrderBy(u => u.ItemId));
        }

        [Fact]
        public void CachedNodeIsReloadedOnlyForAStrongerLock()
        {
            var loader = new GraphLoader();
            var creator = new QrgNodeCreator(new QrgWorkingSet(), loader);

            // The first Shared request loads A1 once, and a second Shared request is answered from
            // the cache with no loader call.
            var shared = creator.GetQrgNodes(new[] { A1 }, QrgLockMode.Shared).Single();
            creator.GetQrgNodes(new[] { A1 }, QrgLockMode.Shared);
            Assert.Single(loader.Calls);

            // An Exclusive request reloads A1 through GetNodes. It updates the cached node object
            // in place, so the earlier reference sees the stronger lock.
            var exclusive = creator.GetQrgNodes(new[] { A1 }, QrgLockMode.Exclusive).Single();
            Assert.Same(shared, exclusive);
            Assert.Equal(QrgLockMode.Exclusive, exclusive.LockMode);
            Assert.Equal(("GetNodes", QrgLockMode.Exclusive), loader.Calls.Last());
        }

        [Fact]
        public void QueuedRequestsMergeSoTheStrongerModeWins()
        {
            var queue = new QrgNodesToProcessDict();
            var node = new QrgNode(new QrgNodeBase(A1, new string[0], QrgLockMode.Shared));
            QrgNodeRecalculationInfo Incremental(QualifiedItem by)
            {
                var info = new QrgNodeRecalculationInfo { RecalculationMode = QrgNodeRecalculationMode.Incremental };
                info.IncrementByPredecessors.Add(by);
                return info;
            }

            // Two Incremental requests for the same node merge by appending their predecessors in
            // arrival order.
            queue.EnsureExists(node, Incremental(D1));
            queue.EnsureExists(node, Incremental(B1));
            Assert.Equal(new[] { D1, B1 }, node.RecalculationInfo.IncrementByPredecessors);

            // A Full request overrides Incremental and clears the predecessor list. A later
            // Incremental request cannot downgrade it.
            queue.EnsureExists(node, new QrgNodeRecalculationInfo { RecalculationMode = QrgNodeRecalculationMode.Full });
            queue.EnsureExists(node, Incremental(D1));
            // The node appears once however often it was queued. GetNodesToProcess drains the
            // queue, which is then empty.
            Assert.Equal(QrgNodeRecalculationMode.Full, Assert.Single(queue.GetNodesToProcess()).RecalculationInfo.RecalculationMode);
            Assert.Empty(node.RecalculationInfo.IncrementByPredecessors);
            Assert.True(queue.IsEmpty);
        }
    }
}

using Aras.QueryBuilder;
using System;
using System.Collections.Generic;


namespace Aras.TreeGridView
{
    /// <summary>
    /// Track expansion state accumulated by master row definitions
    /// in specific execution path
    /// </summary>
    internal class TgvLevelsInfo
    {
        /// <summary>
        /// Levels to expand
        /// </summary>
        private readonly int _levelsToExpand;

        /// <summary>
        /// Accumulated Tgv Row Definitions by path
        /// </summary>
        private readonly Dictionary<string, int> _levelsReachedByQueryReferencePaths;

        /// <summary>
        /// Keep track of activities
        /// </summary>
        private readonly HashSet<ExecutionPathVariable> _trackedPaths;

        /// <summary>
        /// Provide logical row data currently requested
        /// </summary>
        private readonly PathManager _pathManager;

        internal TgvLevelsInfo(PathManager pathManager, int levelsToExpand)
        {
            _pathManager = pathManager;
            _levelsToExpand = levelsToExpand;
            _trackedPaths = [];
            _levelsReachedByQueryReferencePaths = [];
        }

        /// <summary>
        /// Number of expanded master rows on path to parent row
        /// </summary>
        internal int? GetLevel(ExecutionPathVariable executionPath)
        {
            string path = executionPath.GetPath();

            if (!_levelsReachedByQueryReferencePaths.TryGetValue(path, out int level))
            {
                return null;
            }

            return level;
        }

        /// <summary>
        /// Records the level only once per path: the first node flushed for a path sets it, and
        /// later calls return early.
        /// </summary>
        internal void Track(ExecutionPathVariable executionPath, PathNode newNode)
        {
            if (_trackedPaths.Contains(executionPath))
            {
                return;
            }
            _trackedPaths.Add(executionPath);

            // With no levels to expand nothing is recorded, so GetLevel always returns null and
            // the join query is skipped.
            if (_levelsToExpand < 1 || _levelsReachedByQueryReferencePaths.ContainsKey(executionPath.GetPath()))
            {
                return;
            }

            if (newNode == null)
            {
                // A null node records an effectively unlimited depth (2^30 − 1), which the level
                // limits treat as too deep to query further.
                _levelsReachedByQueryReferencePaths.Add(executionPath.GetPath(), 1073741823);
            }
            else
            {
                int levelsReached = 0;
                int count = 0;
                PathNode ancestor = newNode;
                // Counts TopOrChild nodes from the new node up to the fake root, including the new
                // node. Example: master, join, master gives 2.
                do
                {
                    if (ancestor.MapOption == TgvFlatXmlMapOption.TopOrChild) //Only master is expected
                    {
                        ++levelsReached;
                    }
                    ancestor = ancestor.Parent;
                    count++;

                    // Guards against a parent chain that never reaches the fake root.
                    if (count >= 65536) // Ensure not in infinite loop
                    {
                        throw new InvalidOperationException("Infinite loop suspected");
                    }
                } while (ancestor != _pathManager.SingleFakeRootPathNode);

                _levelsReachedByQueryReferencePaths.Add(executionPath.GetPath(), levelsReached);
            }
        }
    }
}

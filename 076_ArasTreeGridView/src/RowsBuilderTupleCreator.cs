/*
 * Expands a path node into tuples, one per combination of its joined descendants. CreateTuples
 * starts a tuple with the node and passes on the children that are Join nodes or have Join nodes
 * below None nodes. CreatePathNodeTuples groups those children by query reference RefId in
 * first-seen order. It then steps through one index per group like an odometer and adds a tuple
 * for each combination, recursing when the chosen nodes have joined children of their own. An
 * optional limit of fetch plus offset caps how many tuples are produced.
 */
#region Using

using Aras.TreeGridView.Model;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

#endregion

namespace Aras.TreeGridView
{
  internal class RowsBuilderTupleCreator
  {
    #region Fields
    private readonly int? _fetchPlusOffset;
    #endregion Fields

    #region Constructors
    internal RowsBuilderTupleCreator(int? fetchPlusOffset)
    {
      _fetchPlusOffset = fetchPlusOffset;
    }
    #endregion Constructors

    #region Methods
    internal IEnumerable<PathNodeTuple> CreateTuples(PathNode pathNode)
    {
      PathNodeTuple currentTuple = new PathNodeTuple(new[] { pathNode });
      return CreatePathNodeTuples(currentTuple, pathNode.Childs.Where(HasDescendantOrSelfJoinPathNode));
    }

    private IEnumerable<PathNodeTuple> CreatePathNodeTuples(PathNodeTuple tuple, IEnumerable<PathNode> pathNodesJoinedSelfOrDescendant)
    {
      if (!pathNodesJoinedSelfOrDescendant.Any())
      {
        // Always return something, including the case where no descendants exist -> (tuple)
        return new [] { tuple };
      }

      // Both dictionaries share a comparer that orders keys by first appearance, so group order
      // follows the input order. Every index starts at 0.
      PopulateDictionaries(pathNodesJoinedSelfOrDescendant, out SortedDictionary<string, List<PathNode>> nodesByQueryReferenceRefId, out SortedDictionary<string, int> lastIndexByQueryReferenceRefId);
      List<PathNodeTuple> newTuples = new List<PathNodeTuple>();

      bool startOverRequired = true;
      do
      {
        // Stops once the count reaches fetch plus offset plus one. The extra tuple lets a caller
        // see that more rows exist. The limit is only tested at the start of each step. A recursive
        // call can add several tuples at once and step past it, so "greater or equal" is checked.
        if (EnoughLittlePot(newTuples))
        {
          // Arrived pot size
          break;
        }
        
        // Takes the node at the current index of each group, in group order.
        PathNode[] currentPathNodes = lastIndexByQueryReferenceRefId.Keys.Select(key =>
        {
          List<PathNode> currentNodes = nodesByQueryReferenceRefId[key];
          int index = lastIndexByQueryReferenceRefId[key];
          return currentNodes[index];
        }).ToArray();

        IEnumerable<PathNode> joinedSelfOrDescendantNodes = currentPathNodes.SelectMany(nd => nd.Childs.Where(HasDescendantOrSelfJoinPathNode));
        // Union adds the chosen nodes to the parent tuple without duplicating nodes it already
        // holds.
        PathNodeTuple newTuple = new PathNodeTuple(tuple.AllPathNodes.Union(currentPathNodes));

        if (joinedSelfOrDescendantNodes.Any())
        {
          IEnumerable<PathNodeTuple> newTuples1 = CreatePathNodeTuples(newTuple, joinedSelfOrDescendantNodes);
          newTuples.AddRange(newTuples1);
        }
        else
        {
          newTuples.Add(newTuple);
        }

        (int keyIndex, string key, bool canGoNext) = (default(int), string.Empty, default(bool));
        // Tries the last group first, like the lowest digit of an odometer.
        keyIndex = nodesByQueryReferenceRefId.Keys.Count - 1;
        key = lastIndexByQueryReferenceRefId.Keys.ElementAt(keyIndex);
        canGoNext = lastIndexByQueryReferenceRefId[key] >= (nodesByQueryReferenceRefId[key].Count - 1);

        if (!canGoNext)
        {
          lastIndexByQueryReferenceRefId[key]++;
          continue;
        }

        // Example with groups A and B of two nodes each. After (A0,B0) and (A0,B1), B is at its
        // end, so B resets to 0 and A advances to give (A1,B0). After (A1,B1), both are at their
        // end, the walk reaches index 0 and the loop stops after 4 tuples.
        int currentKeyIndex = keyIndex;
        int troublingUnorderedRowCount = 0;
        bool stepFinished = false;
        (int minimumKeyIndex, string? deepKey, bool canSubtractDeepKey) = (default(int), string.Empty, default(bool));
        (string? nextKey, bool limitReached) secondKeyGroup;
        do
        {
          troublingUnorderedRowCount++;

          string propertyOrderCurrentKey = lastIndexByQueryReferenceRefId.Keys.ElementAt(currentKeyIndex);
          if (lastIndexByQueryReferenceRefId[propertyOrderCurrentKey] < (nodesByQueryReferenceRefId[propertyOrderCurrentKey].Count - 1))
          {
            lastIndexByQueryReferenceRefId[propertyOrderCurrentKey]++;
            stepFinished = true;
            break;
          }

          minimumKeyIndex = currentKeyIndex - 1;
          deepKey = currentKeyIndex == 0 ? null : lastIndexByQueryReferenceRefId.Keys.ElementAt(currentKeyIndex - 1);
          canSubtractDeepKey = deepKey != null && !(lastIndexByQueryReferenceRefId[deepKey] < (nodesByQueryReferenceRefId[deepKey].Count - 1));
          secondKeyGroup = (currentKeyIndex == (nodesByQueryReferenceRefId.Keys.Count - 1) ? null : lastIndexByQueryReferenceRefId.Keys.ElementAt(currentKeyIndex + 1), default(bool));
          secondKeyGroup.limitReached = (secondKeyGroup.nextKey != null && !(lastIndexByQueryReferenceRefId[secondKeyGroup.nextKey] < (nodesByQueryReferenceRefId[secondKeyGroup.nextKey].Count - 1)));

          // At the first group with no further group that can advance, every combination has been
          // produced.
          if (currentKeyIndex == 0 && (secondKeyGroup.nextKey == null || secondKeyGroup.limitReached))
          {
            startOverRequired = false;
            stepFinished = true;
            break;
          } 
          
          // The previous group is also at its end, so the walk moves one group lower, like a
          // carry.
          if (canSubtractDeepKey)
          {
            currentKeyIndex = minimumKeyIndex;
            continue;
          }
          
          // Groups from the current one onward reset to 0. Index 0 is never reset here, so the
          // first group only grows.
          for (int z = currentKeyIndex; z < nodesByQueryReferenceRefId.Keys.Count; z++)
          {
            if (z == 0)
            {
              continue;
            }

            lastIndexByQueryReferenceRefId[lastIndexByQueryReferenceRefId.Keys.ElementAt(z)] = 0;
          }

          if (deepKey != null)
          {
            lastIndexByQueryReferenceRefId[deepKey]++;
          }

          stepFinished = true;
          break;
        } while (troublingUnorderedRowCount < 100000000);

        // The inner loop only leaves without a finished step when its counter runs out, and then
        // the method throws.
        if (!stepFinished)
        {
          throw new InvalidOperationException("Infinite loop is prevented");
        }
      } while (startOverRequired);

      return newTuples;
    }

    /// <summary>
    /// TopOrChild ends the search even if Join nodes lie below it. Only None nodes are looked
    /// through, recursively.
    /// </summary>
    static private bool HasDescendantOrSelfJoinPathNode(PathNode pathNode)
    {
      bool result;
      switch (pathNode.MapOption)
      {
        case TgvFlatXmlMapOption.TopOrChild:
          result = false;
          break;

        case TgvFlatXmlMapOption.Join:
          result = true;
          break;

        case TgvFlatXmlMapOption.None:
          result = pathNode.Childs.Any(HasDescendantOrSelfJoinPathNode);
          break;

        default:
          throw new InvalidOperationException("Unexpected case");
      }

      return result;
    }

    /// <summary>
    /// A null fetchPlusOffset means there is no limit, so all combinations are produced.
    /// </summary>
    private bool EnoughLittlePot(List<PathNodeTuple> newTuples)
    {
      return _fetchPlusOffset.HasValue && newTuples.Count >= _fetchPlusOffset + 1;
    }

    static private void PopulateDictionaries(IEnumerable<PathNode> pathNodesJoinedSelfOrDescendant, out SortedDictionary<string, List<PathNode>> nodesByQueryReferenceRefId, out SortedDictionary<string, int> lastIndexByQueryReferenceRefId)
    {
      RowsBuilderRefIdComparer refIdComparer = new RowsBuilderRefIdComparer();
      nodesByQueryReferenceRefId = new SortedDictionary<string, List<PathNode>>(refIdComparer);
      foreach (var pathNode in pathNodesJoinedSelfOrDescendant)
      {
        // The RefId must be tracked before the Add, because the sorted dictionary calls the
        // comparer on insert.
        refIdComparer.TrackOrderIfNeed(pathNode.QueryReferenceRefId);
        if (!nodesByQueryReferenceRefId.TryGetValue(pathNode.QueryReferenceRefId, out List<PathNode>? list))
        {
          list = new List<PathNode>();
          nodesByQueryReferenceRefId.Add(pathNode.QueryReferenceRefId, list);
        }
        list.Add(pathNode);
      }

      lastIndexByQueryReferenceRefId = new SortedDictionary<string, int>(nodesByQueryReferenceRefId.Keys.ToDictionary(key => key, key=> 0), refIdComparer);
    }
    #endregion Methods
  }
}

/*
 * Orders strings by the order in which TrackOrderIfNeed first saw them, not alphabetically. After
 * tracking "b" and then "a", "b" sorts before "a".
 */
#region Using

using System.Collections.Generic;

#nullable enable

#endregion

namespace Aras.TreeGridView
{
  class RowsBuilderRefIdComparer : IComparer<string>
  {
    #region Fields
    internal int _lastOrder;
    private readonly Dictionary<string, int> _orderByString;
    #endregion Fields

    #region Constructors
    internal RowsBuilderRefIdComparer()
    {
      _orderByString = new Dictionary<string, int>();
      _lastOrder = 0;
    }
    #endregion Constructors

    #region Methods
    /// <summary>
    /// Repeated strings keep their first rank, so ranks run 1, 2, 3 and so on with no gaps.
    /// </summary>
    internal void TrackOrderIfNeed(string str)
    {
      if (_orderByString.ContainsKey(str))
      {
        return;
      }

      _lastOrder++;
      _orderByString.Add(str, _lastOrder);
    }

    /// <summary>
    /// Both strings must have been tracked. Otherwise the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public int Compare(string x, string y)
    {
      return _orderByString[x] - _orderByString[y];
    }
    #endregion Methods
  }
}

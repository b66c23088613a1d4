/*
 * Turns a result into a small integer flat id. It builds a string key from the item id and the
 * query item ref id and, depending on the mode, adds the last reference ref id or the whole
 * execution path. Each distinct string is then numbered in first-seen order. Ref ids and paths are
 * first shortened to numbers through one deflation map. Within one instance the same inputs always
 * give the same id, so a single instance must serve all keys that need to match.
 */
using Aras.QueryBuilder.Formatters.Converters;

namespace Aras.QueryBuilder.Formatters;

internal class FlatXmlIdCreator : IFlatXmlIdCreator
{
    private readonly FlatXmlKeyProperties _keyProperties;
    private readonly IResolvedConstantsProvider _resolvedConstantsProvider;

    /// <summary>
    /// Ref ids, reference ref ids and paths share this map, and each new string gets the current
    /// count as text: "A" seen first gives "0", then "B" gives "1".
    /// </summary>
    private readonly Dictionary<string, string> _deflatedKeyByLongKey = new();
    private readonly Dictionary<string, int> _flatIdIntByFlatIdStr = new();
    /// <summary>
    /// This reverse map lets GetId recover the key string from an int.
    /// </summary>
    private readonly Dictionary<int, string> _flatIdStrByFlatIdInt = new();

    internal FlatXmlIdCreator(FlatXmlKeyProperties keyProperties)
    {
        if (keyProperties == FlatXmlKeyProperties.IdAndQueryReferencePathResolved)
        {
            // The resolved mode needs an IResolvedConstantsProvider, so only the other constructor
            // can select it.
            throw new ArgumentException("Please use constructor that accepts IResolvedConstantsProvider parameter for IdAndQueryReferencePathResolved key property.", nameof(keyProperties));
        }
        _keyProperties = keyProperties;
    }

    internal FlatXmlIdCreator(IResolvedConstantsProvider resolvedConstantsProvider)
    {
        _keyProperties = FlatXmlKeyProperties.IdAndQueryReferencePathResolved;
        _resolvedConstantsProvider = resolvedConstantsProvider;
    }

    public int GetFlatId(QueryResultItem queryResultItem)
    {
        return GetFlatId(queryResultItem.KeyPropertyValueByName["id"],
            queryResultItem.QueryItem.RefId,
            queryResultItem.ExecutionPath);
    }

    public int GetFlatId(string itemId, string queryItemRefId, ExecutionPathVariable executionPath)
    {
        var flatIdStr = GetFlatIdStr(itemId, queryItemRefId, executionPath);

        if (_flatIdIntByFlatIdStr.ContainsKey(flatIdStr))
        {
            return _flatIdIntByFlatIdStr[flatIdStr];
        }

        // New ids are the current count, so they run 0, 1, 2 with no gaps.
        var flatId = _flatIdIntByFlatIdStr.Keys.Count;

        _flatIdIntByFlatIdStr.Add(flatIdStr, flatId);

        _flatIdStrByFlatIdInt.Add(flatId, flatIdStr);

        return flatId;

    }

    /// <summary>
    /// Returns the text before the first colon, which is the item id; an item id that contains a
    /// colon is cut off at that colon.
    /// </summary>
    public string GetId(int flatId) => _flatIdStrByFlatIdInt[flatId].Split(':')[0];

    private string GetFlatIdStr(string itemId, string queryItemRefId, ExecutionPathVariable executionPath)
    {
        string result;
        switch (_keyProperties)
        {
            case FlatXmlKeyProperties.Id:
                // Item "X" whose ref id was deflated first gives "X:0".
                result = GetFlatIdStrByIdAndQueryItemRefId(itemId, queryItemRefId);
                break;
            
            case FlatXmlKeyProperties.IdAndQueryReferencePath:
                result = GetFlatIdStrByIdAndQueryReferencePath(itemId, queryItemRefId, executionPath);
                break;

            case FlatXmlKeyProperties.IdAndQueryReferenceRefId:
                result = GetFlatIdStrByIdAndQueryReferenceRefId(itemId, queryItemRefId, executionPath);
                break;

            case FlatXmlKeyProperties.IdAndQueryReferencePathResolved:
                result = GetFlatIdStrByIdAndQueryReferencePathResolved(itemId, queryItemRefId, executionPath);
                break;

            default:
                throw new InvalidOperationException();
        }

        return result;
    }

    private string GetFlatIdStrByIdAndQueryItemRefId(string itemId, string queryItemRefId)
    {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", itemId, GetDeflated(queryItemRefId));
    }

    private string GetFlatIdStrByIdAndQueryReferenceRefId(string itemId, string queryItemRefId, ExecutionPathVariable executionPath)
    {
        var flatIdStrByIdAndQueryItemRefId = GetFlatIdStrByIdAndQueryItemRefId(itemId, queryItemRefId);
        var pathSegments = executionPath.GetPathSegments();
        // An empty path uses "/" in place of a segment, so a key might read "X:0:2".
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", flatIdStrByIdAndQueryItemRefId,
            GetDeflated(pathSegments.Any() ? pathSegments.Last() : "/"));
    }

    private string GetFlatIdStrByIdAndQueryReferencePath(string itemId, string queryItemRefId, ExecutionPathVariable executionPath)
    {
        var flatIdStrByIdAndQueryItemRefId = GetFlatIdStrByIdAndQueryItemRefId(itemId, queryItemRefId);
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", flatIdStrByIdAndQueryItemRefId, GetDeflated(executionPath.GetPath()));
    }

    private string GetFlatIdStrByIdAndQueryReferencePathResolved(string itemId, string queryItemRefId, ExecutionPathVariable executionPath)
    {
        var resolvedConstants = _resolvedConstantsProvider.GetResolvedConstants(queryItemRefId);

        // Falls back to the id-and-ref-id key when there are no constants, or when none of them
        // starts with the current path or equals "NotSupportedPattern"; otherwise the full path is
        // used.
        if (resolvedConstants == null ||
            !resolvedConstants.Any(x =>
                x.StartsWith(executionPath.GetPath(), StringComparison.CurrentCulture) ||
                x.Equals("NotSupportedPattern", StringComparison.Ordinal)))
        {
            return GetFlatIdStrByIdAndQueryItemRefId(itemId, queryItemRefId);
        }

        return GetFlatIdStrByIdAndQueryReferencePath(itemId, queryItemRefId, executionPath);
    }

    private string GetDeflated(string longKey)
    {
        if (!_deflatedKeyByLongKey.ContainsKey(longKey))
        {
            _deflatedKeyByLongKey[longKey] = _deflatedKeyByLongKey.Keys.Count
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        return _deflatedKeyByLongKey[longKey];
    }
}

using Microsoft.OData.UriParser;

namespace Aras.Server.ConfigurableWebServices;

internal static class ODataPathExtensions
{
    /// <summary>
    /// Returns the second last element of the <see cref="ODataPath"/> if the collection has at 
    /// least two elements. Does not remove the elements from the collection.
    /// </summary>
    /// <param name="odataPath"></param>
    /// <returns>The second last element of the <see cref="ODataPath"/></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal static ODataPathSegment SecondLast(this ODataPath odataPath)
    {
        if (odataPath == null) throw new ArgumentNullException(nameof(odataPath));
        var count = odataPath.Count;
        if (count < 2) throw new ArgumentException("Collection must contain at least two elements", nameof(odataPath));
        // ElementAt(count - 2); for a path of 4 segments this returns index 2.
        return odataPath.ElementAt(count - 2);
    }

    /// <summary>
    /// Returns the third last element of the <see cref="ODataPath"/> if the collection has at 
    /// least three elements. Does not remove the elements from the collection.
    /// </summary>
    /// <param name="odataPath"></param>
    /// <returns>The third last element of the <see cref="ODataPath"/></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    internal static ODataPathSegment ThirdLast(this ODataPath odataPath)
    {
        if (odataPath == null) throw new ArgumentNullException(nameof(odataPath));
        var count = odataPath.Count;
        if (count < 3) throw new ArgumentException("Collection must contain at least three elements", nameof(odataPath));
        // For a path of 3 segments this returns index 0, the first segment.
        return odataPath.ElementAt(count - 3);
    }


    /// <summary>
    /// Determines if the request destination is an Action (Operation, OperationImport) based on the last segment in the <see cref="ODataPath"/>. Does not remove the elements from the collection.
    /// </summary>
    /// <param name="odataPath"></param>
    /// <returns>True if the last segment is an Action</returns>
    internal static bool IsActionRequest(this ODataPath odataPath)
    {
        // A null LastSegment, as on an empty path, matches neither type and gives false.
        return odataPath.LastSegment is OperationSegment || odataPath.LastSegment is OperationImportSegment;
    }

    /// <summary>
    /// Gets the action name from the last segment identifier (namespace and name are determined by splitting the <see cref="OperationSegment.Identifier"/> field by '.' delimeter and getting the last element, e.g. from 'MyNamespace.MyAction' we get 'MyAction').
    /// </summary>
    /// <param name="odataPath"></param>
    /// <returns></returns>
    internal static string? GetActionNameOnly(this ODataPath odataPath)
    {
        // Returns null for non-action paths, so callers must handle null.
        if (!IsActionRequest(odataPath)) return null;
        // Keeps only the text after the last dot; an identifier without a dot is returned whole.
        return odataPath.LastSegment.Identifier.Split(".").Last();
    }
}

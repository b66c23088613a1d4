/*
 * Holds an immutable list of path segments and caches their slash-joined form once in the
 * constructor. AddPathSegment returns a new instance, so an existing one never changes. Segments
 * ["a","b"] give "/a/b", and no segments give "/".
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Aras.QueryBuilder;

internal class ExecutionPathVariable
{
    private readonly ImmutableList<string> _executionPath;
    private readonly string _executionPathStr;

    public ExecutionPathVariable(IEnumerable<string> path)
    {
        this._executionPath = path.ToImmutableList();
        this._executionPathStr = "/" + string.Join("/", this._executionPath);
    }

    public ExecutionPathVariable() : this(ImmutableList<string>.Empty)
    {
    }

    public ExecutionPathVariable AddPathSegment(string pathSegment) =>
        new(this._executionPath.Add(pathSegment));

    public string GetPath() => this._executionPathStr;

    /// <summary>
    /// The argument is used as a regex anchored at both ends, so "/a/.*" matches "/a/b". A null or
    /// empty argument matches any path.
    /// </summary>
    public bool IsEquals(string path) =>
        string.IsNullOrEmpty(path) || System.Text.RegularExpressions.Regex.IsMatch(this.GetPath(), "^" + path + "$");

    public override string ToString() => this.GetPath();

    public int GetCurrentLevel() => this._executionPath.Count;

    public IEnumerable<string> GetPathSegments() => this._executionPath;
}

// Stand-in for the static scanner's attribute package (not served by NuGet): marker attributes
// that tell the scanner a method cleanses its input. They change nothing at run time; only the
// attributes and constructor forms the parts use are here.
using System;

namespace Veracode.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SqlQueryCleanserAttribute : Attribute
    {
        public SqlQueryCleanserAttribute(string description) { Description = description; }

        public string Description { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CRLFCleanserAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class FilePathCleanserAttribute : Attribute
    {
        public FilePathCleanserAttribute(string description = null) { Description = description; }

        public string Description { get; }
    }
}

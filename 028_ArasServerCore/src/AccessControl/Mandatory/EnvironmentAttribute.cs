using System;

namespace Aras.Server.Core.AccessControl.Mandatory
{
    /// <summary>
    /// The attribute an environment attribute method fills: its name, the .NET type its value must
    /// have, and the value the method sets.
    /// </summary>
    public sealed class EnvironmentAttribute
    {
        public EnvironmentAttribute(string name, Type dotNetType)
        {
            Name = name;
            DotNetType = dotNetType;
        }

        public string Name { get; }

        public Type DotNetType { get; }

        public object Value { get; set; }
    }
}

/*
 * Immutable, serializable description of an environment attribute, plus a name check. Empty is one
 * shared instance with empty strings and String type, and its empty Name fails IsValidName.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	[Serializable]
    internal sealed class EnvironmentAttributeInfo
    {
		public static EnvironmentAttributeInfo Empty { get; } = new EnvironmentAttributeInfo(string.Empty, string.Empty, string.Empty,  InnovatorDataType.String, string.Empty);
		
		public EnvironmentAttributeInfo(string id, string name, string description, InnovatorDataType type, string getValueMethodId)
		{
			Id = id;
			Name = name;
			Description = description;
			Type = type;
			GetValueMethodId = getValueMethodId;
		}
		
		public string Id { get; }
		public string Name { get; }
		public string Description { get; }
		public InnovatorDataType Type { get; }
        public string GetValueMethodId { get; }

        /// <summary>
        /// Requires a dollar sign followed by one or more word characters: "$Region" matches, while
        /// "Region" and "$" do not. In .NET, $ also tolerates a single trailing newline.
        /// </summary>
        private static readonly Regex NameMatcher = new Regex("^\\$\\w+$");

		public static bool IsValidName(string environmentAttributeName)
		{
			return NameMatcher.IsMatch(environmentAttributeName);
		}
	}
}

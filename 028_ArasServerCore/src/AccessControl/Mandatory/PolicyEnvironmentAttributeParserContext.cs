/*
 * Wraps a read-only collection of environment attribute descriptions, stored exactly as passed,
 * for a parser to consult.
 */
using System.Collections.Generic;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	internal sealed class PolicyEnvironmentAttributeParserContext
	{
		public IReadOnlyCollection<EnvironmentAttributeInfo> Attributes { get; }

		public PolicyEnvironmentAttributeParserContext(IReadOnlyCollection<EnvironmentAttributeInfo> attributes)
		{
			Attributes = attributes;
		}
	}
}

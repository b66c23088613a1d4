using System;
using Aras.QueryBuilder;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	/// <summary>
	/// Records whether a policy refers to the named environment attribute, comparing names without
	/// regard to case.
	/// </summary>
	internal class IsEnvironmentAttributeUsedInPolicyVisitor : ExpressionVisitorEmpty
	{
		private readonly string _wantedEnvironmentAttributeName;

		public bool IsUsed { get; private set; }

		public IsEnvironmentAttributeUsedInPolicyVisitor(string name)
		{
			_wantedEnvironmentAttributeName = name;
		}

		public override void Visit(Constant value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			// Once a match is found it is kept, so a later constant that doesn't match cannot
			// reset IsUsed to false.
			if (IsUsed) // we don't need to check other constants since we already found environment attribute in policy we're looking for
			{
				return;
			}

			if (!EnvironmentAttributeInfo.IsValidName(value.RawValue))
			{
				return;
			}

			// first symbol is a Dynamic Attribute flag
			var attributeName = value.RawValue.Substring(1);
			IsUsed = string.Equals(attributeName, _wantedEnvironmentAttributeName, StringComparison.OrdinalIgnoreCase);
		}
	}
}

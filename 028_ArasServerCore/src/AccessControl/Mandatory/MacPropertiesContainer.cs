/*
 * Collects, per MAC policy, the QueryBuilder parts found in its conditions: typed properties,
 * derived attributes, the two kinds of method calls, allowed x-properties and the user visibility
 * SQL.
 */
using System;
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server.Core.AccessControl.Mandatory
{
	/// <summary>
	/// This class contains all MAC <see cref="Aras.QueryBuilder"/> constructions per MAC policy.
	/// Will be used to visit the policy condition.
	/// </summary>
	internal class MacPropertiesContainer
	{
		public Dictionary<string, Type> Properties { get; } = new Dictionary<string, Type>();

		public Dictionary<string, MacDerivedAttributeInfo> Attributes { get; } = new Dictionary<string, MacDerivedAttributeInfo>();

		public List<QueryBuilder.MethodCallExpression> IsClassifiedByXClassConditions { get; } = new List<QueryBuilder.MethodCallExpression>();

		public List<QueryBuilder.MethodCallExpression> IsXPropertyDefinedConditions { get; } = new List<QueryBuilder.MethodCallExpression>();

		/// <summary>
		/// X-properties are deduplicated by id rather than by reference.
		/// </summary>
		public HashSet<AllowedXProperty> XProperties { get; } = new HashSet<AllowedXProperty>(PropertyInfo.IdComparer);

		public string UserVisibilityPolicySql
		{
			get => _userVisibilityPolicySql;
			set
			{
				// Acts as write-once: a value is stored only while the current SQL is null, empty
				// or whitespace. The first non-blank assignment wins, and later ones are silently
				// ignored.
				if (string.IsNullOrWhiteSpace(_userVisibilityPolicySql))
				{
					_userVisibilityPolicySql = value;
				}
			}
		}

		private string _userVisibilityPolicySql = string.Empty;
	}
}

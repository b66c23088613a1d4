using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Aras.IOM;
using Aras.Server.Core.MethodInvocation.Compilers;

namespace Aras.Server.Core.GraphNavigation
{
	/// <summary>
	/// One displayed property of a graph node or connector type. Its value comes from the value
	/// builder method when one is set, else from the template: "{name}" is the property of the
	/// first item of the node that has it, "{@type}" that item's attribute, other text is kept.
	/// </summary>
	public class TypeProperty
	{
		private static readonly Regex Placeholder = new Regex(@"\{(@?)([^{}]+)\}", RegexOptions.Compiled);
		private readonly NodePropertiesGetterBase _valueBuilder;

		public string Name { get; }
		public string ValueTemplate { get; }

		public TypeProperty(string name, string valueTemplate, string valueBuilderMethodId,
			IServerMethodTypeCompiler methodTypeCompiler, ICacheMethod cacheMethod)
		{
			Name = name;
			ValueTemplate = valueTemplate;
			if (!string.IsNullOrEmpty(valueBuilderMethodId))
			{
				_valueBuilder = (NodePropertiesGetterBase)Activator.CreateInstance(methodTypeCompiler.DoCompile(valueBuilderMethodId));
			}
		}

		/// <summary>The item properties the template reads; attributes are left out.</summary>
		public IEnumerable<string> GetListOfBoundItemsProperties()
		{
			return Placeholder.Matches(ValueTemplate ?? string.Empty)
				.Where(match => match.Groups[1].Length == 0)
				.Select(match => match.Groups[2].Value)
				.Distinct(StringComparer.Ordinal)
				.ToList();
		}

		public string GetValue(IList<Item> items, ItemTypeInfo itemType)
		{
			if (_valueBuilder != null)
			{
				return _valueBuilder.GetPropertyValues(items, new[] { this }, itemType).TryGetValue(Name, out var value) ? value : string.Empty;
			}

			return Placeholder.Replace(ValueTemplate ?? string.Empty, match =>
			{
				var isAttribute = match.Groups[1].Length > 0;
				var name = match.Groups[2].Value;
				return items
					.Select(item => isAttribute ? item.getAttribute(name) : item.getProperty(name))
					.FirstOrDefault(value => !string.IsNullOrEmpty(value)) ?? string.Empty;
			});
		}
	}
}

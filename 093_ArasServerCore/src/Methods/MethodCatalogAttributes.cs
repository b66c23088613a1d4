using System;

namespace Aras.Server.Core
{
	/// <summary>Marks a built-in server method to be listed in the method catalog.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class IncludeIntoMethodCatalogAttribute : Attribute
	{
	}

	/// <summary>The parameter names of a built-in server method's entry point.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class MethodParametersAttribute : Attribute
	{
		public MethodParametersAttribute(params string[] names)
		{
			Names = names;
		}

		public string[] Names { get; }
	}

	/// <summary>The assemblies a built-in server method's code refers to.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DynamicReferencesAttribute : Attribute
	{
		public DynamicReferencesAttribute(params string[] assemblies)
		{
			Assemblies = assemblies;
		}

		public string[] Assemblies { get; }
	}
}

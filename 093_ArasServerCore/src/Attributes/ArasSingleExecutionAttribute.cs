using System;

namespace Aras.Server.Attributes
{
	/// <summary>
	/// Marks an action handler that changes the collections its action hands in, so it is to run once
	/// per action. A marker only: nothing in the server reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ArasSingleExecutionAttribute : Attribute
	{
	}
}

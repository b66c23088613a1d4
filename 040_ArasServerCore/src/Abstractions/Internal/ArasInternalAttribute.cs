using System;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Indicates that the attributed type is intended for internal use
	/// </summary>
	[AttributeUsage(
		AttributeTargets.Assembly
		  | AttributeTargets.Class
		  | AttributeTargets.Struct
		  | AttributeTargets.Interface
		  | AttributeTargets.Delegate,
		Inherited = false)]
	public sealed class ArasInternalAttribute : Attribute
	{ }
}

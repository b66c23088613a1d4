using System;

namespace Aras.Server.Core
{
	/// <summary>
	/// The type that implements an internal server method, by the name its Method item gives.
	/// </summary>
	public interface IInternalMethodMap
	{
		/// <summary>Null when no such type can be found.</summary>
		Type GetMethodType(string name);
	}
}

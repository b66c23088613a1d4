using System;

namespace Aras.Server.Core
{
	/// <summary>
	/// No connection configuration is known for the requested database id.
	/// </summary>
	public class DBConfigurationNotFoundException : Exception
	{
		public DBConfigurationNotFoundException(string message) : base(message)
		{
		}
	}
}

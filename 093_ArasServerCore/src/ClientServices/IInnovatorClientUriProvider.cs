using System;

namespace Aras.Server.Core
{
	/// <summary>Where the web client is served, for links written into mail.</summary>
	public interface IInnovatorClientUriProvider
	{
		Uri GetInnovatorClientUri();
	}
}

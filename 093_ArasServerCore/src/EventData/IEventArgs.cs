using System.Collections.Generic;

namespace Aras.Server.Core.EventData
{
	/// <summary>The data of an event raised for a list of items: their ids.</summary>
	public interface IEventArgs
	{
		IList<string> IdList { get; }
	}
}

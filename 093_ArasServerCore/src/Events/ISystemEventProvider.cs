using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// The server's system events by kind; firing one runs the server methods that handle it.
	/// </summary>
	public interface ISystemEventProvider
	{
		ISystemEvent this[EventSpecificData eventType] { get; }
	}

	public interface ISystemEvent
	{
		void Fire(object sender, object eventArgs);
	}
}

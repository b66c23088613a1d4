using System;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>How IServerEvents.ExecuteSyncEvents runs the server events of a sync action.</summary>
	[Flags]
	public enum ServerEventOptions
	{
		None = 0,
		/// <summary>Only the item type's custom event methods run.</summary>
		ExecuteOnlyCustomEvents = 1,
		/// <summary>The event input document is left in its element after the event.</summary>
		LeaveInputInElement = 2,
		RunInCurrentTransaction = 4,
		/// <summary>A fault in the method's result does not stop the action.</summary>
		IgnoreMethodResult = 8,
		SkipServerEventValidation = 16,
		/// <summary>The event arguments are handed to the method as its event data.</summary>
		SetEventData = 32,
		SetNewMethodName = 64,
		SetNewExecutedMethod = 128,
	}

	/// <summary>Runs the server events of an item type for the data synchronization actions.</summary>
	public interface IServerEvents
	{
		/// <summary>
		/// Runs the item type's methods for eventName once per entry: the key is the method's input
		/// document, the value its event arguments (or null).
		/// </summary>
		void ExecuteSyncEvents(ItemTypeInfo itemType, IDictionary<XmlDocument, object> eventParams, string eventName, ServerEventOptions options);
	}
}

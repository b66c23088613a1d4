using System.Collections.Generic;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Told before and after an action changes items; the state returned before is handed back
	/// after, so the two calls pair up (history, derived data).
	/// </summary>
	public interface IChangeTracker
	{
		IActionState BeforeAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist);

		void AfterAction(string actionName, ChangeType changeType, ItemTypeInfo itemType, string[] idlist, Dictionary<string, string> actionParams, IActionState actionState);
	}

	/// <summary>What a change tracker keeps between its before and after calls.</summary>
	public interface IActionState
	{
	}
}

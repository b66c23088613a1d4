using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core.MetaData.ItemType.Events.Default
{
	/// <summary>
	/// Runs the server methods the item type registers for the named event (onBeforePromote,
	/// onPromote, ...) with inDom as their context; results go to outDom. True when a method ran.
	/// </summary>
	public sealed record ExecuteOnXxxServerEvent(
		ItemTypeInfo ItemType,
		XmlDocument InDom,
		XmlDocument OutDom,
		string EventName,
		EventSpecificData EventSpecificData,
		object EventData) : IAction<bool>;
}

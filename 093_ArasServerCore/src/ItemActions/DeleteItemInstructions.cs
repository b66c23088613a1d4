using System;

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>How a delete or purge differs from the plain delete action.</summary>
	public class DeleteItemInstructions
	{
		/// <summary>Runs before the rows go, with the item type and the ids.</summary>
		public Action<ItemTypeInfo, string[]> RunCustomOnBeforeDeleteEventHandler { get; set; }
		/// <summary>Runs after the rows went, with the item type and the ids.</summary>
		public Action<ItemTypeInfo, string[]> RunCustomOnAfterDeleteEventHandler { get; set; }
		/// <summary>True for delete (all generations), false for purge.</summary>
		public bool IsActionDelete { get; set; } = true;
		public bool RunOnBeforeDeleteServerEvent { get; set; } = true;
		public bool RunOnAfterDeleteServerEvent { get; set; } = true;
	}
}

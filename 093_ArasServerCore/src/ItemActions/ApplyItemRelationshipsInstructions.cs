namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// The options of the apply item action for the relationships of one item, handed with each
	/// relationship action it raises.
	/// </summary>
	public class ApplyItemRelationshipsInstructions
	{
	}
}

namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>The kind of change a change tracker is told about.</summary>
	public enum ChangeType
	{
		Add,
		Update,
		Delete,
		Promote,
		LifeCycle,
		Reset
	}
}

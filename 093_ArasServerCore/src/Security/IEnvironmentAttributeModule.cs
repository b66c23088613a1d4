namespace Aras.Server.Core.AccessControl.Mandatory
{
	/// <summary>
	/// The environment attributes of the current request, as mandatory access rules read them.
	/// </summary>
	public interface IEnvironmentAttributeModule
	{
		/// <summary>The evaluated attributes as one string, the form the secured functions take.</summary>
		string SerializeEvaluatedEnvironmentAttributes();
	}
}

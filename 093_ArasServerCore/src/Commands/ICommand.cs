namespace Aras.Server.Core
{
	/// <summary>
	/// A command that acts on its request and returns nothing; a refusal is thrown.
	/// </summary>
	public interface ICommand<in TRequest>
	{
		void Execute(TRequest request);
	}
}

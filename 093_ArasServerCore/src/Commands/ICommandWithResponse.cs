namespace Aras.Server.Core
{
	/// <summary>
	/// A command that acts on its request and answers with a response; a refusal is thrown.
	/// </summary>
	public interface ICommand<in TRequest, out TResponse>
	{
		TResponse Execute(TRequest request);
	}
}

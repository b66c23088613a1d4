namespace Aras.Server.Core
{
	/// <summary>
	/// A query that answers its context without changing anything.
	/// </summary>
	public interface IQuery<in TContext, out TResult>
	{
		TResult Ask(TContext context);
	}
}

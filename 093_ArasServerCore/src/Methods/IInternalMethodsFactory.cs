namespace Aras.Server.Core
{
	/// <summary>
	/// Gives the server's own method class named by an internal method's code
	/// ("Namespace.Class,Assembly").
	/// </summary>
	public interface IInternalMethodsFactory
	{
		IInternalMethod GetMethodByTypeName(string typeName);
	}
}

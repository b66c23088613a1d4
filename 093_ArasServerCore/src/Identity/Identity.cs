namespace Aras.Server.Security
{
	/// <summary>
	/// An identity named by the code that grants it; the security permissions of the request find
	/// its id when it is granted.
	/// </summary>
	public sealed class Identity
	{
		private Identity(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static Identity GetByName(string name)
		{
			return new Identity(name);
		}
	}
}

namespace Aras.Server.Security
{
	/// <summary>
	/// An identity named by the code that grants it, by name or by id; the security permissions of
	/// the request find the id of one named by name when it is granted.
	/// </summary>
	public sealed class Identity
	{
		private Identity(string id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>Null for an identity named by name until its id is looked up.</summary>
		public string Id { get; }

		public string Name { get; }

		public static Identity GetByName(string name)
		{
			return new Identity(null, name);
		}

		public static Identity GetById(string id)
		{
			return new Identity(id, null);
		}
	}
}

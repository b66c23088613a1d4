namespace Aras.Server.Core
{
	/// <summary>
	/// Values kept for the length of one request, by key; a missing key reads as null.
	/// </summary>
	public interface IContextState
	{
		object this[object key] { get; set; }

		bool Contains(object key);

		void Add(object key, object value);

		void Remove(object key);
	}
}

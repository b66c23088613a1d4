namespace Aras.Server.Core
{
	/// <summary>
	/// How a requested connection is prepared: ReadWrite is opened and enlisted in the scope's
	/// transactions, OpenOnly is opened only, ActiveTransactionOnly is enlisted only, ReadOnly and
	/// Clone are neither (such a connection opens on its first command).
	/// </summary>
	public enum DatabaseGetType
	{
		ReadOnly,
		ReadWrite,
		OpenOnly,
		ActiveTransactionOnly,
		Clone,
	}
}

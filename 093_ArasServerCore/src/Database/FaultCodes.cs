namespace Aras.Server.Core
{
	/// <summary>
	/// SOAP fault codes the server answers with.
	/// </summary>
	public static class FaultCodes
	{
		public const string Aras_GeneralServerFault = "SOAP-ENV:Server";

		/// <summary>No item matches a get's criteria.</summary>
		public const string GetItem_NoItemsFound = "0";
	}
}

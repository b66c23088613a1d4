namespace Aras.Server.Core.SoapActions
{
	/// <summary>
	/// Handed to Soap.MakeResponseMessage with the request's SOAPACTION header; its callers call no member
	/// of it, so it declares none.
	/// </summary>
	public interface ISoapActionNameTransformer
	{
	}
}

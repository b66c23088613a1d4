namespace Aras.Server.Core
{
	/// <summary>Makes the validators for whole requests and for requests of one item type and action.</summary>
	public interface IXmlValidatorFactory
	{
		IRequestXmlValidator CreateRequestXmlValidator();

		IRequestXmlValidator CreateActionRequestXmlValidator(string itemTypeName, string action);
	}
}

namespace Aras.Server.Core.ConfigSections
{
	/// <summary>
	/// How the server hands on its e-mail. The first three keep the numbers of
	/// System.Net.Mail.SmtpDeliveryMethod; MicrosoftGraphApi sends through the Graph API instead of SMTP.
	/// </summary>
	public enum MailDeliveryMethod
	{
		Network = 0,
		SpecifiedPickupDirectory = 1,
		PickupDirectoryFromIIS = 2,
		MicrosoftGraphApi = 3
	}
}

namespace Aras.Server.Core.ConfigSections
{
	/// <summary>
	/// The mail server the server sends through: the SMTP host and its account, or the Graph API
	/// application (tenant, client id and secret) when DeliveryMethod is MicrosoftGraphApi.
	/// </summary>
	public class SmtpServerConfig
	{
		public MailDeliveryMethod DeliveryMethod { get; set; }

		/// <summary>The SMTP host; "QUEUE" drops the mail into the IIS pickup directory.</summary>
		public string SmtpServerHost { get; set; }

		public int SmtpServerPort { get; set; } = 25;

		public bool IsSslEnabled { get; set; }

		/// <summary>The SMTP account; blank means anonymous.</summary>
		public string User { get; set; }

		public string Password { get; set; }

		/// <summary>The folder mail is written to with SpecifiedPickupDirectory.</summary>
		public string PickupDirectoryLocation { get; set; }

		public string TenantId { get; set; }

		public string ClientId { get; set; }

		public string ClientSecret { get; set; }
	}
}

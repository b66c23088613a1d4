namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>One workflow e-mail queued in the transaction for one identity.</summary>
	public sealed class WorkflowEmail
	{
		public string IdentityName { get; set; }
		public string Subject { get; set; }
		public string PlainBody { get; set; }
		public string HtmlBody { get; set; }
		public string FromUser { get; set; }
	}
}

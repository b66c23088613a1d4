namespace Aras.Server.Core.ConfigSections
{
    /// <summary>The report server the server renders reports through, and the account it signs in with.</summary>
    public class ReportingServicesConfig
    {
        public string ReportServer { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }
}

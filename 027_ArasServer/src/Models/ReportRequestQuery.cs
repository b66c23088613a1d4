using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Models
{
    /// <summary>
    /// This model describes query parameters of the report request with the specific naming. These parameters are described by the ReportViewer Web Control.
    /// Reference: https://learn.microsoft.com/en-us/sql/reporting-services/report-server/report-server-url-access-parameters-and-extensions?view=sql-server-ver16&viewFallbackFrom=sqlallproducts-allversions
    /// </summary>
    class ReportRequestQuery
    {
        /// <summary>
        /// Each property binds only to its exact prefixed query key, such as "irs:Folder" or
        /// "rc:Zoom". Renaming a key breaks existing report URLs. Every value stays an unparsed
        /// string.
        /// </summary>
        [FromQuery(Name = "irs:Folder")]
        public string Folder { get; set; }

        [FromQuery(Name = "irs:Report")]
        public string Report { get; set; }

        [FromQuery(Name = "rs:Format")]
        public string Format { get; set; }

        [FromQuery(Name = "rc:Parameters")]
        public string Parameters { get; set; }

        [FromQuery(Name = "rc:Area")]
        public string Area { get; set; }

        [FromQuery(Name = "rc:Toolbar")]
        public string Toolbar { get; set; }

        [FromQuery(Name = "rc:Zoom")]
        public string Zoom { get; set; }
    }
}

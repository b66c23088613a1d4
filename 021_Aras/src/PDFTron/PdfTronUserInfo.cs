namespace Aras.PDFTron
{
    /// <summary>
    /// Class describes details about user who is working with PdfTron plugin.
    /// </summary>
    public class PdfTronUserInfo
    {
        /// <summary>
        /// Pdf plugin user
        /// </summary>
        public string PdfTronUser { get; set; }
        /// <summary>
        /// Pdf plugin password
        /// </summary>
        public string PdfTronPassword { get; set; }
    }
}

/*
 * Contract whose single Get method returns a PdfTronUserInfo value.
 */
namespace Aras.PDFTron
{
    internal interface IPdfTronUserInfoProvider
    {
        PdfTronUserInfo Get();
    }
}

/*
 * Converter operations that take page, rotation, crop, dpi and layer values as strings together
 * with the HttpContext to answer on; SetFilePassword is the one member without a context.
 */
using Microsoft.AspNetCore.Http;

namespace Aras.PDFTron
{
    public interface IXODConverter
    {
        void ConvertPageToImage(
            string page,
            string zoom,
            string angle,
            string rectX,
            string rectY,
            string rectW,
            string rectH,
            string dpi,
            string layers,
            HttpContext context);

        void ConvertImageToPdf(HttpContext context);

        void GetPageCount(HttpContext context);

        void CheckDocInCache(string page, string angle, string layers, HttpContext context);

        void GetClientLicense(HttpContext context);

        void SetFilePassword(string securityOption);
    }
}

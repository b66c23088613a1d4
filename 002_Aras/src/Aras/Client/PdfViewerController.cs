/*
 * Serves document viewer requests at a fixed handler route, dispatching on the action query
 * parameter to a converter that writes its own response through the HttpContext. The converter is
 * built before dispatch from the file URL, a server base URL, per-user parameters, the shared
 * memory cache and an optional password. Every action therefore needs a valid absolute file URL,
 * including an unrecognized action, which builds the converter and then writes nothing.
 */
using System;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Aras.PDFTron;
using Aras.Client.Filters;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Client
{
    [ApiController]
    [Route("HttpHandlers/ConvertPdfToXOD.ashx")]
    [PdfViewerExceptionHandlingFilter]
    class PdfViewerController : ControllerBase
    {
        private readonly IMemoryCache _cache;
        private readonly IInnovatorServerUrlProvider _innovatorServerUrlProvider;
        public PdfViewerController(IMemoryCache cache, IInnovatorServerUrlProvider innovatorServerUrlProvider)
        {
            _cache = cache;
            _innovatorServerUrlProvider = innovatorServerUrlProvider;
        }

        public void Index()
        {
            HttpContext ctx = Request.HttpContext;
            // Converting StringValues to string gives null when the parameter is absent, so
            // missing values reach the converter as null; repeated values are joined with commas.
            String action = (String)Request.Query["action"];

            var converter = GetXODConverter();

            if (action == "to_png")
            {
                String page = (String)Request.Query["page"];
                String percents = (String)Request.Query["percents"];
                String angle = (String)Request.Query["angle"];
                String rectX = (String)Request.Query["rectX"];
                String rectY = (String)Request.Query["rectY"];
                String rectW = (String)Request.Query["rectW"];
                String rectH = (String)Request.Query["rectH"];
                String dpi = (String)Request.Query["dpi"];
                String layers = (String)Request.Query["layers"];
                // The layers value is URL-decoded once more, on top of the framework's own query
                // decoding.
                layers = HttpUtility.UrlDecode(layers);

                converter.ConvertPageToImage(page, percents, angle, rectX, rectY, rectW, rectH, dpi, layers, ctx);
                return;
            }

            // Each branch returns after its converter call, so exactly one action runs per
            // request.
            if (action == "to_pdf")
            {
                converter.ConvertImageToPdf(ctx);
                return;
            }

            if (action == "page_count")
            {
                converter.GetPageCount(ctx);
                return;
            }

            if (action == "check_cache")
            {
                String page = (String)Request.Query["page"];
                String angle = (String)Request.Query["angle"];
                String layers = (String)Request.Query["layers"];
                layers = HttpUtility.UrlDecode(layers);

                converter.CheckDocInCache(page, angle, layers, ctx);
                return;
            }

            if (action == "client_data")
            {
                converter.GetClientLicense(ctx);
                return;
            }
        }

        // virtual method to support testability and dependency injection
        internal virtual IXODConverter GetXODConverter()
        {
            string url = (String)Request.Query["file"];
            // new Uri throws when the file parameter is missing or not an absolute URI, before any
            // action is chosen.
            Uri documentUri = new Uri(url);

            string innovatorServerBaseUrl = _innovatorServerUrlProvider.GetInnovatorServerBaseUrl();
            var userParameters = new PdfTronUserParameters();
            var parameters = userParameters.GetPDFTronUserInfo();
            var converter = new XODConverter(new Uri(innovatorServerBaseUrl), documentUri, parameters, _cache);

            // An absent ac parameter reaches SetFilePassword as null.
            string password = (String)Request.Query["ac"];
            converter.SetFilePassword(password);
            return converter;
        }
    }
}

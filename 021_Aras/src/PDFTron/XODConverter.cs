/*
 * Serves a vault file to HTTP callers as PDFTron output. The file URL's query supplies the
 * database name, file id, token, vault id and file name. The bytes are downloaded through the
 * vault's internal URL when one is known, kept in the memory cache, and turned into a PDF
 * document, rendered page images, a page count or a PDF built from image frames. Construction
 * first wires a request sender to the server and fetches a server license, and PDFNet is
 * initialized once per process. The vault table, license keys, file bytes and rendered pages all
 * live in the injected IMemoryCache, so converters sharing one cache share those entries, and
 * SetFilePassword must be called before an encrypted PDF is loaded.
 */
using Aras.IOM.ServerExtensions.Authentication;
using Aras.Net;
using ImageMagick;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using pdftron;
using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.OCG;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Web;
using System.Xml;
using Convert = System.Convert;

namespace Aras.PDFTron
{
    public class XODConverter : IXODConverter
    {
        /// <summary>
        /// Name of the file URL query parameter holding the file id, which starts the file cache
        /// key.
        /// </summary>
        private const string FileIdParameter = "fileId";
        /// <summary>
        /// Sliding lifetime of cached file bytes and rendered pages; with an unbounded absolute
        /// expiration, an entry lives as long as it is read at least once every 30 minutes.
        /// </summary>
        private const int FileSlidingExpirationMinutes = 30;
        private const int LicenseKeyAbsoluteExpirationMinutes = 1;
        private readonly pdftron.PDF.Convert.XODOutputOptions _pdfTronOptions;
        private readonly Uri _fileUri;
        private readonly Uri _innovatorServerBaseUri;
        private readonly IInnovatorServerRequestSender _innovatorServerRequestSender;
        private readonly IMemoryCache _cache;
        private readonly ApplicationRequestProvider _applicationRequestProvider;
        /// <summary>
        /// Password for encrypted PDFs, decoded by SetFilePassword; it stays null until then and is
        /// used only when not blank.
        /// </summary>
        private string _pwd;

        /// <summary>
        /// Static, so PDFNet.Initialize runs once per process however many converters are built.
        /// </summary>
        private static bool _isInitialized;

        /// <summary>
        /// Public entry that always builds the default request sender and uses the shared
        /// ApplicationRequestProvider.
        /// </summary>
        public XODConverter(Uri innovatorServerBaseUri, Uri fileUri, PdfTronUserInfo pdfTronUserInfo, IMemoryCache cache) :
            this(innovatorServerBaseUri, fileUri, pdfTronUserInfo, null, cache, ApplicationRequestProvider.Instance)
        {
        }

        /// <summary>
        /// Takes the sender and request provider as parameters so they can be replaced; a null
        /// sender falls back to the default chain built below.
        /// </summary>
        internal XODConverter(
            Uri innovatorServerBaseUri,
            Uri fileUri,
            PdfTronUserInfo pdfTronUserInfo,
            IInnovatorServerRequestSender innovatorServerRequestSender,
            IMemoryCache cache,
            ApplicationRequestProvider applicationRequestProvider
            )
        {
            // These fields must be set before Initialize below, because ConsumeLicense reads the
            // cache, the server URI and the request sender, and GetQueryParameter reads the file
            // URI.
            _fileUri = fileUri;
            _cache = cache;
            _applicationRequestProvider = applicationRequestProvider;

            _innovatorServerBaseUri = innovatorServerBaseUri;

            // Without an injected sender, a default one is built around a
            // UserTokenByFileTokenProvider fed with the user info, a discovery document provider
            // for InnovatorServer.aspx, the server URI and the dbName, fileId and token query
            // values.
            _innovatorServerRequestSender = innovatorServerRequestSender ??
                    new InnovatorServerRequestSender(
                            new UserTokenByFileTokenProvider(
                                    pdfTronUserInfo,
                                    new CacheableDiscoveryDocumentProvider(
                                        innovatorServerBaseUri.AbsoluteUri + "InnovatorServer.aspx", null, null, null),
                                    innovatorServerBaseUri,
                                    GetQueryParameter("dbName"),
                                    GetQueryParameter(FileIdParameter),
                                    GetQueryParameter("token")),
                            _applicationRequestProvider);

            Initialize();

            // Made after Initialize so PDFNet is set up before any of its objects exist; thumbnail
            // output is turned off.
            _pdfTronOptions = new pdftron.PDF.Convert.XODOutputOptions();
            _pdfTronOptions.SetOutputThumbnails(false);
        }

        private void Initialize()
        {
            // The license is looked up on every construction, from the cache or the server, so a
            // failing license request makes construction throw even after PDFNet is initialized.
            var licenseKey = ConsumeLicense(GetQueryParameter("dbName"), "GetPDFTronLicenseData");
            if (!_isInitialized)
            {
                pdftron.PDFNet.Initialize(licenseKey);
                _isInitialized = true;
            }
        }

        public void GetClientLicense(Microsoft.AspNetCore.Http.HttpContext context)
        {
            if (context == null)
            {
                return;
            }

            // Uses the client license action, which is cached under its own key apart from the
            // server license fetched in Initialize, and writes the key inside a Result element.
            var licenseKey = ConsumeLicense(GetQueryParameter("dbName"), "GetPDFTronClientLicenseData");
            XmlDocumentToResponse(context.Response, licenseKey);
        }

        public void SetFilePassword(string securityOption)
        {
            if (string.IsNullOrEmpty(securityOption))
            {
                return;
            }

            // Decoded from Base64 and then read as ASCII; bad Base64 throws FormatException, and a
            // null or empty option leaves any earlier password in place.
            var bytes = Convert.FromBase64String(securityOption);
            _pwd = Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Returns null when the file URI has no query or lacks the parameter; repeated names come
        /// back joined with commas, as ParseQueryString does.
        /// </summary>
        private string GetQueryParameter(string paramName)
        {
            string param = null;
            var query = _fileUri.Query;
            if (!string.IsNullOrWhiteSpace(query))
            {
                param = HttpUtility.ParseQueryString(query)[paramName];
            }

            return param;
        }

        /// <summary>
        /// Joins file id and token: fileId ABC with token xyz gives ABCTokenxyz, and a missing
        /// token still gives ABCToken. A blank file id is returned as is, and callers treat that
        /// blank key as no caching.
        /// </summary>
        private string GetFileCacheKey()
        {
            var fileId = GetQueryParameter(FileIdParameter);
            if (string.IsNullOrWhiteSpace(fileId))
            {
                return fileId;
            }

            return fileId + "Token" + GetQueryParameter("token");
        }

        /// <summary>
        /// Extends the file key: ABCTokenxyz with page 2, angle e_90 and layers A gives
        /// ABCTokenxyzPage2Anglee_90LayersA. Page and angle are always appended, even when empty,
        /// so the result is never blank.
        /// </summary>
        private string GetObjectCacheKey(string page, string angle, string layers)
        {
            var key = GetFileCacheKey();
            key += "Page" + page;
            key += "Angle" + angle;
            if (!string.IsNullOrWhiteSpace(layers))
            {
                key += "Layers" + layers;
            }

            return key;
        }

        private byte[] GetDocAsByteArray()
        {
            // With a blank key the cache is skipped, both for the lookup and for storing the
            // download below.
            var key = GetFileCacheKey();
            byte[] result = null;
            if (!string.IsNullOrWhiteSpace(key))
            {
                result = _cache.Get<byte[]>(key);
            }
            if (result == null)
            {
                // Downloads from the vault's internal address when the vault table lists one,
                // otherwise from the file URI itself.
                var fileUri = TransformFileUrlToInternalFileUrl(GetQueryParameter("dbName"), _fileUri);
                var cookieProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
                using (var fileServerResponse = _applicationRequestProvider.GetWebRequest(fileUri, cookieProvider).GetResponse())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        fileServerResponse.GetResponseStream().CopyTo(memoryStream);
                        result = memoryStream.ToArray();
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            _cache.Set(key, result, new MemoryCacheEntryOptions
                            {
                                AbsoluteExpiration = DateTimeOffset.MaxValue,
                                SlidingExpiration = TimeSpan.FromMinutes(FileSlidingExpirationMinutes)
                            });
                        }
                    }
                }
            }

            return result;
        }

        private Uri TransformFileUrlToInternalFileUrl(string dbName, Uri fileUrl)
        {
            // The vault table is keyed by upper-cased vault id, holds the public and internal
            // vault URLs, and is kept in the shared cache for five minutes after each load.
            var vaultInfos = _cache.Get<Dictionary<string, Tuple<string, string>>>("VaultInfos");
            if (vaultInfos == null)
            {
                try
                {
                    var innovatorServerUri = _innovatorServerBaseUri.AbsoluteUri + "InnovatorServer.aspx";

                    var request = "<Item type='Vault' action='get' select='id,vault_url,vault_url_internal' />";
                    // Asks the server through ApplyItem for the id, vault_url and
                    // vault_url_internal of every Vault item.
                    var response = _innovatorServerRequestSender.SendRequest(new Uri(innovatorServerUri), dbName, "ApplyItem", request);

                    if (string.IsNullOrEmpty(response))
                    {
                        throw new InvalidOperationException("Cannot get Vaults: empty response returned.");
                    }

                    var xmlDoc = new XmlDocument()
                    {
                        XmlResolver = null,
                    };
                    xmlDoc.LoadXml(response);

                    // A reply with no Result element is treated as a fault, and the XML of its
                    // Fault element becomes the error message.
                    var resultNode = xmlDoc.SelectSingleNode("//Result");
                    if (resultNode == null)
                    {
                        var faultMessage = xmlDoc.SelectSingleNode("//*[local-name()='Fault']");
                        throw new InvalidOperationException(faultMessage.OuterXml);
                    }

                    vaultInfos = new Dictionary<string, Tuple<string, string>>();
                    // Items without an id are skipped, and ids are upper-cased so the later lookup
                    // ignores case; two items with the same id make Add throw, which the catch
                    // below wraps.
                    foreach (XmlNode node in resultNode.SelectNodes("Item"))
                    {
                        var id = node.SelectSingleNode("id")?.InnerText;
                        if (!string.IsNullOrEmpty(id))
                        {
                            var vaultUrl = node.SelectSingleNode("vault_url")?.InnerText;
                            var vaultInternalUrl = node.SelectSingleNode("vault_url_internal")?.InnerText;
                            vaultInfos.Add(id.ToUpperInvariant(), new Tuple<string, string>(vaultUrl, vaultInternalUrl));
                        }
                    }

                    if (vaultInfos.Count == 0)
                    {
                        throw new InvalidOperationException("Cannot find valid Vaults information.");
                    }
                }
                catch (Exception ex)
                {
                    // Each failure above, including empty or malformed replies, surfaces as
                    // InvalidOperationException with the original as the inner exception, and
                    // nothing is cached.
                    throw new InvalidOperationException("Cannot load Vaults information: " + ex.Message + ".", ex);
                }

                _cache.Set("VaultInfos", vaultInfos, new MemoryCacheEntryOptions
                {
                    AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(5),
                });
            }

            // The vault id must come from the file URI's own query, so a URI without a query fails
            // here.
            if (string.IsNullOrEmpty(fileUrl.Query))
            {
                throw new FormatException("File uri does not contain query parameters.");
            }

            var parameters = HttpUtility.ParseQueryString(fileUrl.Query);
            var vaultId = parameters["vaultId"];
            if (string.IsNullOrEmpty(vaultId))
            {
                throw new InvalidOperationException($"Cannot find '{"vaultId"}' query parameter: Existed query parameters '{string.Join(",", parameters.AllKeys)}'.");
            }
            if (!vaultInfos.TryGetValue(vaultId.ToUpperInvariant(), out var vaultInfo))
            {
                throw new InvalidOperationException($"Cannot find Vault information by '{vaultId}' id.");
            }

            // Item2 is the internal URL; when a vault has none, the public file URI is used
            // unchanged.
            var internalVaultUrl = vaultInfo.Item2;
            if (string.IsNullOrEmpty(internalVaultUrl))
            {
                return fileUrl;
            }

            // Keeps the internal URL's scheme, host and path but takes the file URI's query; the
            // leading '?' is stripped because UriBuilder adds its own separator.
            var urlBuilder = new UriBuilder(internalVaultUrl)
            {
                Query = fileUrl.Query.TrimStart('?'),
            };
            return urlBuilder.Uri;
        }

        private PDFDoc GetPdfDoc()
        {
            PDFDoc pdfDoc;
            var doc = GetDocAsByteArray();
            // The format is decided by the fileName query extension alone. A .pdf in any case
            // loads as PDF, and anything else, including a missing name, is read as images through
            // Magick.NET.
            var extension = Path.GetExtension(GetQueryParameter("fileName"));
            if (".pdf".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                pdfDoc = new PDFDoc(doc, doc.Length);
                // The standard handler is tried with the password only when one is set and
                // PDFTron's default handler fails; without a password no handler is initialized
                // here.
                if (CheckIfNeedToInitStdSecurityHandlerInPdfDoc(pdfDoc))
                {
                    pdfDoc.InitStdSecurityHandler(_pwd);
                }
            }
            else
            {
                pdfDoc = GetPdfFromImage();
            }

            return pdfDoc;
        }

        public void ConvertImageToPdf(Microsoft.AspNetCore.Http.HttpContext context)
        {
            if (context == null)
            {
                return;
            }

            // Each frame of the downloaded file becomes one page, and the linearized PDF is
            // written straight to the response body; the document is disposed even if saving
            // fails.
            context.Response.ContentType = "application/pdf";
            PDFDoc doc = null;
            try
            {
                doc = GetPdfFromImage();
                doc.Save(context.Response.Body, pdftron.SDF.SDFDoc.SaveOptions.e_linearized);
            }
            finally
            {
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Turns image density into pixels per inch. Zero density falls back to 96, density per
        /// centimeter is multiplied by 2.54 (118.11 per cm gives 300), and any other unit is taken
        /// as already per inch.
        /// </summary>
        private static double CalculateResolution(double resolution, DensityUnit resolutionUnit)
        {
            const int defaultResolution = 96;
            if (resolution == 0)
            {
                return defaultResolution;
            }

            if (resolutionUnit == DensityUnit.PixelsPerCentimeter)
            {
                return resolution * 2.54;
            }

            return resolution;
        }

        private PDFDoc GetPdfFromImage()
        {
            var doc = GetDocAsByteArray();
            using (var builder = new ElementBuilder())
            using (var writer = new ElementWriter())
            {
                // The returned document is owned by the caller, unlike the builder and writer,
                // which are disposed here.
                var pdfDocument = new PDFDoc();
                using (var images = new MagickImageCollection(doc))
                {
                    foreach (var image in images)
                    {
                        // Page size in PDF points at 72 per inch: a 960 by 480 pixel frame at 96
                        // DPI gives a 720 by 360 point page.
                        double width = (image.Width * 72) / CalculateResolution(image.Density.X, image.Density.Units);
                        double height = (image.Height * 72) / CalculateResolution(image.Density.Y, image.Density.Units);

                        using (var img = Image.Create(pdfDocument, image.ToByteArray()))
                        using (var pdfRect = new Rect(0, 0, width, height))
                        {
                            Page page = pdfDocument.PageCreate(pdfRect);
                            writer.Begin(page);

                            using (var mtrx = new Matrix2D())
                            {
                                // Scales PDFTron's unit image square to the whole page, so the
                                // image fills the page exactly.
                                mtrx.Set(width, 0, 0, height, 0, 0);
                                Element element = builder.CreateImage(img, mtrx);
                                writer.WritePlacedElement(element);
                                // The writer must End before the page is appended; the builder and
                                // writer are reused for the next frame.
                                writer.End();
                                pdfDocument.PagePushBack(page);
                            }
                        }
                    }

                    return pdfDocument;
                }
            }
        }

        /// <summary>
        /// Returns PNG bytes of one page, cached per file, page, angle and layers. A given dpi is
        /// also part of the key, so each dpi is cached separately.
        /// </summary>
        private byte[] GetPageBytes(string page, string angle, string dpi, string layers)
        {
            PDFDoc doc = null;
            PDFDraw draw = null;
            MemoryStream ms = null;
            Context ctx = null;
            try
            {
                // The key is never blank, because GetObjectCacheKey always appends page and angle;
                // a dpi adds a suffix, as in ABCTokenxyzPage2AngleDpi150.
                var key = GetObjectCacheKey(page, angle, layers);
                if (!string.IsNullOrWhiteSpace(dpi))
                {
                    key += "Dpi" + dpi;
                }
                byte[] result = null;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    result = _cache.Get<byte[]>(key);
                }
                if (result == null)
                {
                    // On a miss the whole document is loaded, from cached bytes when possible; the
                    // layer and rotation changes below touch only this in-memory copy.
                    doc = GetPdfDoc();
                    Config config = doc.GetOCGConfig();
                    // layers is a semicolon-separated list of layer names. A name ending in &&
                    // turns that layer on, any other listed name turns it off, and unlisted layers
                    // keep their default state, so Walls&&;Doors shows Walls and hides Doors.
                    if (!string.IsNullOrWhiteSpace(layers) && doc.HasOC())
                    {
                        pdftron.SDF.Obj order = config.GetOrder();
                        if (order != null)
                        {
                            var layerNames = layers.Split(';');
                            var n = order.Size();
                            // Only dictionary entries at the top level of the order array are
                            // matched; nested arrays of child layers are skipped.
                            for (var i = 0; i < n; ++i)
                            {
                                var obj = order.GetAt(i);

                                if (obj.IsDict())
                                {
                                    var group = new Group(obj);
                                    foreach (var layer in layerNames)
                                    {
                                        var state = false;
                                        var layerName = layer;
                                        if (layerName.EndsWith("&&", StringComparison.CurrentCulture))
                                        {
                                            layerName = layerName.Substring(0, layerName.Length - 2);
                                            state = true;
                                        }

                                        // Names are compared exactly, case included, and the first
                                        // matching entry in the list decides the state.
                                        if (layerName.Equals(group.GetName(), StringComparison.Ordinal))
                                        {
                                            group.SetInitialState(config, state);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // page is parsed in the current culture and passed to PDFTron's 1-based
                    // GetPage; non-numeric text throws FormatException.
                    int pageNum = Convert.ToInt32(page, CultureInfo.CurrentCulture);
                    var selPage = doc.GetPage(pageNum);

                    // angle must be a Page.Rotate member name. Enum.IsDefined matches names only
                    // and is case-sensitive, so numbers or other text leave the rotation
                    // unchanged.
                    if (!string.IsNullOrWhiteSpace(angle)
                        && Enum.IsDefined(typeof(Page.Rotate), angle))
                    {
                        SetCalculatedRotation(selPage, angle);
                    }

                    // Renders at 96 DPI unless dpi is given; dpi is parsed in the current culture,
                    // so its decimal separator must match the server's culture.
                    var dotsPerInch = 96D;
                    if (!string.IsNullOrWhiteSpace(dpi))
                    {
                        dotsPerInch = Convert.ToDouble(dpi, CultureInfo.CurrentCulture);
                    }

                    draw = new PDFDraw();
                    draw.SetDPI(dotsPerInch);
                    draw.SetDrawAnnotations(false);
                    if (config != null)
                    {
                        // The layer config, with the states set above, decides which layers are
                        // drawn.
                        ctx = new Context(config);
                        draw.SetOCGContext(ctx);
                    }

                    // PDFDraw exports to a file, so the image goes through a temporary file that
                    // is read back and deleted.
                    var filePath = Path.GetTempFileName();

                    draw.Export(selPage, filePath);
                    result = File.ReadAllBytes(filePath);
                    File.Delete(filePath);
                    _cache.Set(key, result, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpiration = DateTimeOffset.MaxValue,
                        SlidingExpiration = TimeSpan.FromMinutes(FileSlidingExpirationMinutes)
                    });
                }

                return result;
            }
            finally
            {
                // Runs on both a hit and a miss; on a hit every object here is still null.
                doc?.Dispose();
                draw?.Dispose();
                ms?.Dispose();
                ctx?.Dispose();
            }
        }

        /// <summary>
        /// Adds the requested rotation to the page's current one, so a page at e_90 given e_180
        /// ends at e_270. Callers check the name with Enum.IsDefined first, because Enum.Parse
        /// throws on unknown names.
        /// </summary>
        internal static void SetCalculatedRotation(Page selPage, string angle)
        {
            var pageRotate = Page.AddRotations(selPage.GetRotation(), (Page.Rotate)Enum.Parse(typeof(Page.Rotate), angle));
            selPage.SetRotation(pageRotate);
        }

        public void ConvertPageToImage(
            string page,
            string zoom,
            string angle,
            string rectX,
            string rectY,
            string rectW,
            string rectH,
            string dpi,
            string layers,
            Microsoft.AspNetCore.Http.HttpContext context)
        {
            if (context == null)
            {
                return;
            }

            MagickImage image = null;
            try
            {
                // The page image comes from the cache or a fresh render and is cropped and scaled
                // here; the cropped result is not cached.
                image = new MagickImage(GetPageBytes(page, angle, dpi, layers));

                image.Depth = 32;

                // Cropping happens only when all four rectangle values are given; otherwise the
                // whole page image is returned unscaled, even when a zoom is given.
                if (!string.IsNullOrWhiteSpace(rectX) && !string.IsNullOrWhiteSpace(rectY)
                    && !string.IsNullOrWhiteSpace(rectW) && !string.IsNullOrWhiteSpace(rectH))
                {
                    float x = Convert.ToSingle(rectX, CultureInfo.CurrentCulture);
                    float y = Convert.ToSingle(rectY, CultureInfo.CurrentCulture);
                    float width = Convert.ToSingle(rectW, CultureInfo.CurrentCulture);
                    float height = Convert.ToSingle(rectH, CultureInfo.CurrentCulture);

                    // Negative values are rejected before zoom and clamping are applied.
                    if (x < 0 || y < 0 || width < 0 || height < 0)
                    {
                        throw new ArgumentException("Some of the rectX, rectY, rectW or rectH parameters are negative");
                    }

                    // The rectangle is given in zoomed viewer pixels and is divided by zoom/100 to
                    // reach page image pixels: with zoom 200, x 100 and width 400 become 50 and
                    // 200.
                    if (!string.IsNullOrWhiteSpace(zoom))
                    {
                        var zoomConverted = Convert.ToSingle(zoom, CultureInfo.CurrentCulture) / 100;
                        x /= zoomConverted;
                        y /= zoomConverted;
                        width /= zoomConverted;
                        height /= zoomConverted;
                    }

                    // workaround for R39 bug: if user selection is slightly more than the whole page
                    x = Math.Min(x, image.Width);
                    y = Math.Min(y, image.Height);
                    // Because x is capped at the image width, the room left after x is zero or
                    // more, which keeps width and height non-negative for the unsigned casts
                    // below.
                    width = Math.Min(width, image.Width - x);
                    height = Math.Min(height, image.Height - y);

                    var geometry = new MagickGeometry(
                        (int)Math.Round(x),
                        (int)Math.Round(y),
                        (uint)Math.Round(width),
                        (uint)Math.Round(height));
                    image.Crop(geometry);
                    // Scales the cropped part back up by the zoom percent, so the 200 pixel crop
                    // from the example is returned 400 pixels wide.
                    if (!string.IsNullOrWhiteSpace(zoom))
                    {
                        var zoomConverted = Convert.ToDouble(zoom, CultureInfo.CurrentCulture);
                        image.Scale(new Percentage(zoomConverted));
                    }
                }

                // Encoded as 8-bit palette PNG, whatever depth was set above.
                var writeToResponseBytes = image.ToByteArray(MagickFormat.Png8);
                context.Response.Body.Write(writeToResponseBytes);
            }
            finally
            {
                image?.Dispose();
            }
        }

        public void CheckDocInCache(string page, string angle, string layers, Microsoft.AspNetCore.Http.HttpContext context)
        {
            if (context == null)
            {
                return;
            }

            context.Response.ContentType = "text/xml";
            context.Response.Clear();
            byte[] bytes = null;

            // A page entry is checked first when any of page, angle or layers is given. Its key
            // has no Dpi part, so only pages rendered without a dpi are found.
            if (!string.IsNullOrWhiteSpace(page)
                || !string.IsNullOrWhiteSpace(angle)
                || !string.IsNullOrWhiteSpace(layers))
            {
                var key = GetObjectCacheKey(page, angle, layers);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    bytes = _cache.Get<byte[]>(key);
                }
            }

            // Falls back to the cached file bytes, so True is also reported when only the file is
            // cached.
            if (bytes == null)
            {
                var key = GetFileCacheKey();
                if (!string.IsNullOrWhiteSpace(key))
                {
                    bytes = _cache.Get<byte[]>(key);
                }
            }

            // Writes True or False, as bool.ToString spells them, inside a Result element.
            XmlDocumentToResponse(context.Response, (bytes != null).ToString() + string.Empty);
        }

        public void GetPageCount(Microsoft.AspNetCore.Http.HttpContext context)
        {
            if (context == null)
            {
                return;
            }

            context.Response.ContentType = "text/xml";
            context.Response.Clear();

            // Downloads and parses the file when it is not cached; for non-PDF files the count is
            // the number of image frames.
            using (var doc = GetPdfDoc())
            {
                var pageCount = doc.GetPageCount();
                // Invariant culture keeps the count free of culture-specific digits and
                // separators.
                var response = pageCount.ToString(CultureInfo.InvariantCulture);
                XmlDocumentToResponse(context.Response, response);
            }
        }

        private bool CheckIfNeedToInitStdSecurityHandlerInPdfDoc(PDFDoc pdfDoc)
        {
            // Because of the short-circuit, the default handler is tried only when a password is
            // set; a true result from it means no password was needed.
            return !string.IsNullOrWhiteSpace(_pwd) && !pdfDoc.InitSecurityHandler();
        }

        protected static void XmlDocumentToResponse(Microsoft.AspNetCore.Http.HttpResponse response, string value)
        {
            if (response != null)
            {
                var settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                };

                var xmlDoc = new XmlDocument()
                {
                    XmlResolver = null,
                };
                // The value is set as inner text, so characters such as < are escaped; with the
                // declaration omitted, the body holds only this one element.
                var xmlNode = xmlDoc.CreateNode("element", "Result", string.Empty);

                xmlNode.InnerText = value;
                xmlDoc.AppendChild(xmlNode);

                using (var writer = XmlWriter.Create(response.Body, settings))
                {
                    xmlDoc.Save(writer);
                }
            }
        }

        private string ConsumeLicense(string dbName, string action)
        {
            // Each action, whether server or client license, has its own cache entry holding the
            // decrypted key for one minute; NeverRemove keeps it from eviction under memory
            // pressure but not from that expiry.
            var licenseKey = _cache.Get<string>(action);
            if (licenseKey != null)
            {
                return licenseKey;
            }

            var innovatorServerUri = _innovatorServerBaseUri.AbsoluteUri + "InnovatorServer.aspx";

            var request = $"<Item type='Method' action='{action}' />";
            // Asks the server through ApplyMethod to run the Method named by action.
            var response = _innovatorServerRequestSender.SendRequest(new Uri(innovatorServerUri), dbName, "ApplyMethod", request);

            // Empty replies and replies with no Result element throw VerificationException, and
            // unparsable XML throws FormatException.
            if (string.IsNullOrEmpty(response))
            {
                throw new VerificationException("License for Aras.PDFTron was not consumed: response is empty");
            }

            var xmlDoc = new XmlDocument()
            {
                XmlResolver = null,
            };

            try
            {
                xmlDoc.LoadXml(response);
            }
            catch (Exception ex)
            {
                throw new FormatException("License for Aras.PDFTron was not consumed: " + ex.Message);
            }

            var resultNode = xmlDoc.SelectSingleNode("//Result");
            if (resultNode == null)
            {
                var faultMessage = xmlDoc.SelectSingleNode("//*[local-name()='Fault']");
                throw new VerificationException("License for Aras.PDFTron was not consumed: " + faultMessage.OuterXml);
            }

            var encryptedLicenseKey = resultNode.InnerText;
            // The Result text is decrypted with CryptoManager's public key and trimmed before it
            // is used and cached.
            licenseKey = CryptoManager.GetCryptoManager().DecryptWithPublicKey(encryptedLicenseKey);
            licenseKey = licenseKey.Trim();

            _cache.Set(action, licenseKey, new MemoryCacheEntryOptions
            {
                AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(1),
                Priority = CacheItemPriority.NeverRemove
            });
            return licenseKey;
        }
    }
}

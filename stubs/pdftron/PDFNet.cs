// Stand-in for the pdftron PDF SDK, a native document renderer that no package registry serves.
// It holds only the members the PDF viewer (Aras.PDFTron.XODConverter) and the watermark converter
// (Aras.PDF.Watermarking.PdfWatermarkConverter) call, so that code builds and runs up to the SDK: it renders nothing, and every document operation refuses with
// NotSupportedException.
using System;
using System.IO;
using pdftron.Common;
using pdftron.PDF.OCG;

namespace pdftron
{
    public static class PDFNet
    {
        public static bool IsInitialized { get; private set; }

        public static void Initialize(string licenseKey)
        {
            // Any non-empty key counts as initialized, without the license check the SDK performs,
            // and nothing is loaded.
            IsInitialized = !string.IsNullOrEmpty(licenseKey);
        }

        internal static Exception NoRenderer() => new NotSupportedException("The PDF SDK is a stand-in in this build: no document renderer is available.");
    }
}

namespace pdftron.Common
{
    public sealed class Matrix2D : IDisposable
    {
        /// <summary>
        /// The matrix ignores its six values and holds nothing.
        /// </summary>
        public void Set(double a, double b, double c, double d, double h, double v) { }

        public void Dispose() { }
    }
}

namespace pdftron.SDF
{
    public static class SDFDoc
    {
        public enum SaveOptions { e_incremental = 1, e_remove_unused = 2, e_hex_strings = 4, e_omit_xref = 8, e_linearized = 16, e_compatibility = 32 }
    }

    public sealed class Obj
    {
        public int Size() => throw PDFNet.NoRenderer();

        public Obj GetAt(int index) => throw PDFNet.NoRenderer();

        public bool IsDict() => throw PDFNet.NoRenderer();
    }
}

namespace pdftron.PDF
{
    public static class Convert
    {
        public sealed class XODOutputOptions
        {
            public bool OutputThumbnails { get; private set; } = true;

            public void SetOutputThumbnails(bool include) => OutputThumbnails = include;
        }
    }

    public sealed class Rect : IDisposable
    {
        /// <summary>
        /// The coordinates are discarded, so the rectangle holds no box.
        /// </summary>
        public Rect(double x1, double y1, double x2, double y2) { }

        public void Dispose() { }
    }

    public sealed class Page
    {
        public enum Rotate { e_0, e_90, e_180, e_270 }

        public static Rotate AddRotations(Rotate r0, Rotate r1) => (Rotate)(((int)r0 + (int)r1) % 4);

        public Rotate GetRotation() => throw PDFNet.NoRenderer();

        public void SetRotation(Rotate angle) => throw PDFNet.NoRenderer();
    }

    public sealed class Element
    {
    }

    public sealed class Image : IDisposable
    {
        public static Image Create(PDFDoc doc, byte[] imageData) => throw PDFNet.NoRenderer();

        public void Dispose() { }
    }

    public sealed class PDFDoc : IDisposable
    {
        public PDFDoc() => throw PDFNet.NoRenderer();

        public PDFDoc(byte[] buf, int bufSize) => throw PDFNet.NoRenderer();

        public PDFDoc(string filepath) => throw PDFNet.NoRenderer();

        public bool InitSecurityHandler() => throw PDFNet.NoRenderer();

        public bool InitStdSecurityHandler(string password) => throw PDFNet.NoRenderer();

        public Config GetOCGConfig() => throw PDFNet.NoRenderer();

        public bool HasOC() => throw PDFNet.NoRenderer();

        public Page GetPage(int pageNumber) => throw PDFNet.NoRenderer();

        public int GetPageCount() => throw PDFNet.NoRenderer();

        public Page PageCreate(Rect mediaBox) => throw PDFNet.NoRenderer();

        public void PagePushBack(Page page) => throw PDFNet.NoRenderer();

        public void Save(Stream stream, SDF.SDFDoc.SaveOptions flags) => throw PDFNet.NoRenderer();

        public void Save(string path, SDF.SDFDoc.SaveOptions flags) => throw PDFNet.NoRenderer();

        /// <summary>
        /// Disposing releases nothing here, where the SDK's objects free native memory.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class PageSet : IDisposable
    {
        public enum Filter { e_all, e_even, e_odd }

        public PageSet() { }

        public PageSet(int onePage) { }

        public PageSet(int rangeStart, int rangeEnd, Filter filter) { }

        public void AddPage(int onePage) { }

        public void Dispose() { }
    }

    public sealed class Stamper : IDisposable
    {
        public enum SizeType { e_relative_scale }

        public enum HorizontalAlignment { e_horizontal_center }

        public enum VerticalAlignment { e_vertical_center }

        /// <summary>
        /// The size type, scale factors, opacity, alignment and background flag are all accepted
        /// and dropped. Only StampPage and DeleteStamps refuse.
        /// </summary>
        public Stamper(SizeType sizeType, double a, double b) { }

        public void SetOpacity(double opacity) { }

        public void SetAlignment(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment) { }

        public void SetAsBackground(bool background) { }

        public void StampPage(PDFDoc dest, Page src, PageSet destPages) => throw PDFNet.NoRenderer();

        public static void DeleteStamps(PDFDoc doc, PageSet pageSet) => throw PDFNet.NoRenderer();

        public void Dispose() { }
    }

    public sealed class ElementBuilder : IDisposable
    {
        public Element CreateImage(Image img, Matrix2D mtx) => throw PDFNet.NoRenderer();

        public void Dispose() { }
    }

    public sealed class ElementWriter : IDisposable
    {
        public void Begin(Page page) => throw PDFNet.NoRenderer();

        public void WritePlacedElement(Element element) => throw PDFNet.NoRenderer();

        public void End() => throw PDFNet.NoRenderer();

        public void Dispose() { }
    }

    public sealed class PDFDraw : IDisposable
    {
        /// <summary>
        /// The drawing settings are ignored. Only Export refuses.
        /// </summary>
        public void SetDPI(double dpi) { }

        public void SetDrawAnnotations(bool render) { }

        public void SetOCGContext(Context ctx) { }

        public void Export(Page page, string filename) => throw PDFNet.NoRenderer();

        public void Dispose() { }
    }
}

namespace pdftron.PDF.OCG
{
    public sealed class Config
    {
        public SDF.Obj GetOrder() => throw PDFNet.NoRenderer();
    }

    public sealed class Group
    {
        public Group(SDF.Obj ocg) => throw PDFNet.NoRenderer();

        public string GetName() => throw PDFNet.NoRenderer();

        public void SetInitialState(Config cfg, bool state) => throw PDFNet.NoRenderer();
    }

    public sealed class Context : IDisposable
    {
        public Context(Config cfg) { }

        public void Dispose() { }
    }
}

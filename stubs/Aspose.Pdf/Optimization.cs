// Stand-in for Aspose.Pdf's optimisation options (see Document.cs): Document.OptimizeResources reads them.
namespace Aspose.Pdf.Optimization
{
    /// <summary>The flags besides the image ones need no code: PDFsharp writes only reachable objects.</summary>
    public sealed class OptimizationOptions
    {
        public bool LinkDuplcateStreams { get; set; }
        public bool RemoveUnusedObjects { get; set; }
        public bool RemoveUnusedStreams { get; set; }
        public bool AllowReusePageContent { get; set; }
        public bool UnembedFonts { get; set; }
        public ImageCompressionOptions ImageCompressionOptions { get; } = new ImageCompressionOptions();
    }

    public sealed class ImageCompressionOptions
    {
        public bool CompressImages { get; set; }
        public int ImageQuality { get; set; }
    }
}

/*
 * Runs the image2pdf command through CMain.Main on two generated images named in a list file, then
 * reopens each output with PDFsharp to check page count, page size and the single image on each
 * page. Every instance builds its own temp folder with an OUT subfolder and the list in the
 * constructor, and Dispose deletes the whole tree. Main must return 1 on success and 0 on failure.
 * With a fourth argument the images merge into one PDF of that name; without it each image gets
 * its own file, named after the image plus ".pdf".
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SyleTo;
using Xunit;

// Main sets the static prosses.iniFile and tests swap Console.Out, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ImageToPdfTests : IDisposable
{
    /// <summary>
    /// A fresh GUID name per instance; xUnit creates a new instance for each test, so no two tests
    /// share files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string outDir;
    private readonly string list;

    public ImageToPdfTests()
    {
        outDir = Directory.CreateDirectory(Path.Combine(dir, "OUT")).FullName;
        list = Path.Combine(dir, "list.txt");
        // The list holds full paths, one per line: a 300x200 PNG, then a 120x400 JPEG, and the
        // merge test expects that order as page order.
        File.WriteAllLines(list, new[] { MakeImage(dir, "a.png", 300, 200, ImageFormat.Png), MakeImage(dir, "b.jpg", 120, 400, ImageFormat.Jpeg) });
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    // What the action writes to the console.
    internal static string CaptureConsole(Action action)
    {
        // Kept so that the real console can be restored afterwards.
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restoring in finally means a throwing action cannot leave later tests writing into
            // this StringWriter.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    private static string MakeImage(string folder, string name, int width, int height, ImageFormat format)
    {
        string file = Path.Combine(folder, name);
        using (Bitmap bitmap = new Bitmap(width, height))
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Red);
                g.FillEllipse(Brushes.Yellow, 0, 0, width / 2, height / 2);
            }
            bitmap.Save(file, format);
        }
        return file;
    }

    // Each page is the image's pixel size and draws one image of that size.
    private static void AssertImagePage(PdfPage page, int width, int height)
    {
        // Pixels map one to one onto points, so a 300x200 image must give a 300x200-point page.
        Assert.Equal(width, page.Width.Point);
        Assert.Equal(height, page.Height.Point);
        PdfDictionary xobjects = page.Resources.Elements.GetDictionary("/XObject");
        // Fails if the page references more than one XObject, so a single image drawn at that size
        // is all the page may hold.
        Assert.Single(xobjects.Elements);
        foreach (string key in xobjects.Elements.Keys)
        {
            PdfDictionary image = xobjects.Elements.GetDictionary(key);
            Assert.Equal(width, image.Elements.GetInteger("/Width"));
            Assert.Equal(height, image.Elements.GetInteger("/Height"));
        }
    }

    [Fact]
    public void EachImageBecomesItsOwnPdf()
    {
        Assert.Equal(1, CMain.Main(new[] { "image2pdf", outDir, list }));
        PdfDocument a = PdfReader.Open(Path.Combine(outDir, "a.png.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(1, a.PageCount);
        AssertImagePage(a.Pages[0], 300, 200);
        PdfDocument b = PdfReader.Open(Path.Combine(outDir, "b.jpg.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(1, b.PageCount);
        AssertImagePage(b.Pages[0], 120, 400);
    }

    [Fact]
    public void MergedNameWritesOnePdfInListOrder()
    {
        Assert.Equal(1, CMain.Main(new[] { "image2pdf", outDir, list, "all.pdf" }));
        // Only all.pdf may exist, so a merge writes no per-image files beside it.
        Assert.Equal(new[] { Path.Combine(outDir, "all.pdf") }, Directory.GetFiles(outDir));
        PdfDocument all = PdfReader.Open(Path.Combine(outDir, "all.pdf"), PdfDocumentOpenMode.Import);
        Assert.Equal(2, all.PageCount);
        AssertImagePage(all.Pages[0], 300, 200);
        AssertImagePage(all.Pages[1], 120, 400);
    }

    [Fact]
    public void MissingImageFailsTheMerge()
    {
        // A third, nonexistent entry makes the whole merge return 0 and write nothing, not even
        // the two good pages.
        File.AppendAllText(list, Path.Combine(dir, "missing.png") + Environment.NewLine);
        Assert.Equal(0, CMain.Main(new[] { "image2pdf", outDir, list, "all.pdf" }));
        Assert.Empty(Directory.GetFiles(outDir));
    }

    [Fact]
    public void BadArgumentsReturnZero()
    {
        // A missing list file, the pdf2image command given this list, and a missing list argument
        // each return 0, and none of them writes into OUT.
        Assert.Equal(0, CMain.Main(new[] { "image2pdf", outDir, Path.Combine(dir, "none.txt") }));
        Assert.Equal(0, CMain.Main(new[] { "pdf2image", outDir, list }));
        Assert.Equal(0, CMain.Main(new[] { "image2pdf", outDir }));
        Assert.Empty(Directory.GetFiles(outDir));
    }
}

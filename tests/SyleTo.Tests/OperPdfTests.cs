/*
 * Drives OperPdf's Split, Decode, Merge, Compress and Compress2 on PDFs built with PDFsharp in a
 * per-test temp folder, then reads the results back with PdfReader. MakePdf encodes each page's
 * 1-based index in its width, so Widths recovers which source pages reached an output and in what
 * order. A user password, with a fixed owner password, protects a file, and photo pages get a
 * noisy 400x300 image for compression to work on. The asserts expect 1 for success, 0 for failure,
 * and 2 when compressed output is not smaller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

public class OperPdfTests : IDisposable
{
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    // Page i (from 1) is 100 + i points wide, so a page's width tells where it came from.
    private string MakePdf(string name, int pageCount, string password = null, bool photos = false)
    {
        string file = Path.Combine(dir, name);
        // Seeding with the page count makes the noise repeat from run to run for the same page
        // count.
        Random random = new Random(pageCount);
        using (PdfDocument doc = new PdfDocument())
        {
            for (int i = 1; i <= pageCount; i++)
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(100 + i);
                if (photos)
                {
                    using (Bitmap bitmap = new Bitmap(400, 300, PixelFormat.Format24bppRgb))
                    using (MemoryStream png = new MemoryStream())
                    {
                        for (int x = 0; x < 400; x++)
                        {
                            for (int y = 0; y < 300; y++)
                            {
                                // The XOR binds after * and /, so at x = 200 red is 200*255/400 =
                                // 127 XOR a value below 64, staying within 64..127. With the
                                // random blue channel this keeps the lossless PNG stream large,
                                // which leaves room for lossy re-encoding to shrink it.
                                bitmap.SetPixel(x, y, Color.FromArgb(x * 255 / 400 ^ random.Next(64), y * 255 / 300, random.Next(256)));
                            }
                        }
                        bitmap.Save(png, ImageFormat.Png);
                        using (XGraphics gfx = XGraphics.FromPdfPage(page))
                        {
                            // Drawn 100 wide and 300 tall at the top left of a page that is 100 +
                            // i points wide.
                            gfx.DrawImage(XImage.FromStream(png), 0, 0, 100, 300);
                        }
                    }
                }
            }
            if (password != null)
            {
                // Once a user password is set, PdfReader needs that password to open the file.
                doc.SecuritySettings.UserPassword = password;
                doc.SecuritySettings.OwnerPassword = "owner";
            }
            doc.Save(file);
        }
        return file;
    }

    private static int[] Widths(string file)
    {
        // Width minus 100 gives the source index; for example, a 103-point page maps to 3.
        return PdfReader.Open(file, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(p => (int)p.Width.Point - 100).ToArray();
    }

    private static string Content(PdfPage page)
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < page.Contents.Elements.Count; i++)
        {
            // UnfilteredValue gives the decompressed bytes, so operators can still be matched
            // after content streams are compressed.
            text.Append(Encoding.ASCII.GetString(page.Contents.Elements.GetDictionary(i).Stream.UnfilteredValue));
        }
        return text.ToString();
    }

    // The output is under a quarter of the source with the same pages, and page 1 alone has the
    // stamp: blue 50-point text, turned 45 degrees about the page centre, at half opacity.
    private static void AssertCompressedAndStamped(string src, string outFile)
    {
        // The output must be under a quarter of the source size, which the test expects of the
        // image re-encoding.
        Assert.True(new FileInfo(outFile).Length < new FileInfo(src).Length / 4);
        Assert.Equal(new[] { 1, 2, 3 }, Widths(outFile));
        PdfDocument doc = PdfReader.Open(outFile, PdfDocumentOpenMode.Import);
        for (int i = 0; i < 3; i++)
        {
            // Only the first page may contain a font selection operator, so only it carries text.
            Assert.Equal(i == 0, Content(doc.Pages[i]).Contains(" Tf"));
        }
        string first = Content(doc.Pages[0]);
        // Sets the fill colour to pure blue.
        Assert.Contains("0 0 1 rg", first);
        Assert.Contains("/F0 50 Tf", first);
        // 0.7071068 is cos 45 and sin 45. The translation 50.5 421 is the centre of page 1: width
        // 101 / 2 and height 842 / 2, since MakePdf leaves the height at its default.
        Assert.Contains("0.7071068 0.7071068 -0.7071068 0.7071068 50.5 421 cm", first);
        PdfDictionary states = doc.Pages[0].Resources.Elements.GetDictionary("/ExtGState");
        // Opacity reaches the page as an ExtGState /ca value. The tolerance allows for the alpha
        // passing through a byte: (int)(0.5 * 255) = 127, and 127 / 255 is about 0.498.
        Assert.Contains(states.Elements.Keys, key => Math.Abs(states.Elements.GetDictionary(key).Elements.GetReal("/ca") - 0.5) < 0.01);
    }

    [Fact]
    public void SplitWritesTheChosenPagesInOrder()
    {
        string src = MakePdf("five.pdf", 5);
        string outFile = Path.Combine(dir, "out.pdf");
        // Listed order is kept, giving 3, 1, 2; a null password is accepted for an unprotected
        // file.
        Assert.Equal(1, OperPdf.Split(src, outFile, "3,1-2", null));
        Assert.Equal(new[] { 3, 1, 2 }, Widths(outFile));
        // A reversed range comes out ascending here (3, 4, 5), unlike Util.GetPageList's 5, 4, 3.
        Assert.Equal(1, OperPdf.Split(src, outFile, "5-3", ""));
        Assert.Equal(new[] { 3, 4, 5 }, Widths(outFile));
        // An empty range selects every page.
        Assert.Equal(1, OperPdf.Split(src, outFile, "", null));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Widths(outFile));
    }

    [Fact]
    public void SplitFailsOnMissingFileOrWrongPassword()
    {
        string src = MakePdf("locked.pdf", 2, "pw");
        string outFile = Path.Combine(dir, "out.pdf");
        Assert.Equal(0, OperPdf.Split(Path.Combine(dir, "none.pdf"), outFile, "1", null));
        // Both a wrong password and no password fail on the locked file, and neither leaves an
        // output behind.
        Assert.Equal(0, OperPdf.Split(src, outFile, "1", "wrong"));
        Assert.Equal(0, OperPdf.Split(src, outFile, "1", null));
        Assert.False(File.Exists(outFile));
        Assert.Equal(1, OperPdf.Split(src, outFile, "2", "pw"));
        Assert.Equal(new[] { 2 }, Widths(outFile));
    }

    [Fact]
    public void DecodeWritesAFileThatOpensWithoutPassword()
    {
        string src = MakePdf("locked.pdf", 3, "pw");
        string outFile = Path.Combine(dir, "open.pdf");
        Assert.Equal(0, OperPdf.Decode(src, outFile, "wrong"));
        Assert.False(File.Exists(outFile));
        Assert.Equal(1, OperPdf.Decode(src, outFile, "pw"));
        Assert.Equal(new[] { 1, 2, 3 }, Widths(outFile));
    }

    [Fact]
    public void MergeJoinsEntriesWithTheirPasswordsAndPages()
    {
        string a = MakePdf("a.pdf", 2);
        string b = MakePdf("b.pdf", 4, "pw");
        string outFile = Path.Combine(dir, "merged.pdf");
        // One missing entry fails the whole merge, and no file is written.
        Assert.Equal(0, OperPdf.Merge(outFile, new List<string> { a, Path.Combine(dir, "none.pdf") }));
        Assert.False(File.Exists(outFile));
        // An entry may carry "file|password|pages": b's pages 2 and 3 follow a's pages 1 and 2,
        // giving widths 1, 2, 2, 3.
        Assert.Equal(1, OperPdf.Merge(outFile, new List<string> { a, b + "|pw|2-3" }));
        Assert.Equal(new[] { 1, 2, 2, 3 }, Widths(outFile));
    }

    [Fact]
    public void CompressShrinksImagesAndStampsTheFirstPages()
    {
        string src = MakePdf("photos.pdf", 3, photos: true);
        string outFile = Path.Combine(dir, "small.pdf");
        Assert.Equal(1, OperPdf.Compress(src, outFile, 30, null, "Mark", 1));
        AssertCompressedAndStamped(src, outFile);
    }

    [Fact]
    public void CompressDeletesAnOutputThatIsNotSmaller()
    {
        string src = MakePdf("plain.pdf", 3);
        string outFile = Path.Combine(dir, "small.pdf");
        int ret = 0;
        // The lambda stores the return value in ret while CaptureConsole collects what is printed.
        string output = ImageToPdfTests.CaptureConsole(() => ret = OperPdf.Compress(src, outFile, 30, null, null, 0));
        // 2 means the output was not smaller; plain pages hold no images to shrink, and the file
        // must then be gone.
        Assert.Equal(2, ret);
        Assert.False(File.Exists(outFile));
        // Compress2 would say so a second time.
        Assert.Single(output.Split('\n'), line => line.Contains("无法压缩"));
    }

    [Fact]
    public void Compress2WorksPageByPageAndRemovesItsTempFiles()
    {
        // This source is password-protected, so Compress2 must open it with "pw".
        string src = MakePdf("photos.pdf", 3, "pw", photos: true);
        string outFile = Path.Combine(dir, "small.pdf");
        // A snapshot of temp subfolders; the same list afterwards shows that Compress2 left no
        // folder behind.
        string[] temp = Directory.GetDirectories(Path.GetTempPath());
        Assert.Equal(1, OperPdf.Compress2(src, outFile, 30, "pw", "Mark", 1));
        Assert.Equal(temp, Directory.GetDirectories(Path.GetTempPath()));
        AssertCompressedAndStamped(src, outFile);
    }
}

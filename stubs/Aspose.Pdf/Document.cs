// Stand-in for Aspose.Pdf (a paid library that no registry here serves): a small working
// replacement of the members SyleTo calls, which hands the PDF work on to PDFsharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Aspose.Pdf.Optimization;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    /// <summary>There is no licence to be had, so every licence file is refused.</summary>
    public sealed class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("This stand-in for Aspose.Pdf has no licence and refuses " + licenseName);
        }
    }

    public sealed class Document : IDisposable
    {
        private readonly PdfDocument pdf = new PdfDocument();
        // The opened file in Import mode, the only mode PDFsharp copies pages from.
        private readonly PdfDocument source;
        // Kept so that a saved copy stays protected until Decrypt is called.
        private string password;

        public Document()
        {
            Pages = new PageCollection(pdf);
        }

        public Document(string file) : this(file, "")
        {
        }

        /// <summary>Throws when the file is missing or the password does not open it.</summary>
        public Document(string file, string password) : this()
        {
            bool asked = false;
            // PDFsharp asks for the password only when the file is protected, and asks again while it is wrong.
            source = PdfReader.Open(new MemoryStream(File.ReadAllBytes(file)), PdfDocumentOpenMode.Import, args =>
            {
                args.Password = password;
                args.Abort = asked;
                asked = true;
            });
            if (source == null)
            {
                throw new UnauthorizedAccessException("The password does not open " + file);
            }
            if (asked)
            {
                this.password = password;
            }
            foreach (PdfPage page in source.Pages)
            {
                Pages.list.Add(new Page(pdf.AddPage(page), page));
            }
        }

        public PageCollection Pages { get; }

        public void Decrypt()
        {
            password = null;
        }

        /// <summary>Draws what was added to the pages, then writes the file.</summary>
        public void Save(string file)
        {
            foreach (Page page in Pages.list)
            {
                page.Render();
            }
            if (!string.IsNullOrEmpty(password))
            {
                pdf.SecuritySettings.UserPassword = password;
            }
            pdf.Save(file);
        }

        /// <summary>
        /// Compresses the content streams and, with CompressImages, re-encodes each 8-bit RGB image
        /// as JPEG at ImageQuality, keeping the new stream only where it is smaller. Unused objects
        /// go because PDFsharp writes only what the pages reach.
        /// </summary>
        public void OptimizeResources(OptimizationOptions options)
        {
            pdf.Options.CompressContentStreams = true;
            if (!options.ImageCompressionOptions.CompressImages)
            {
                return;
            }
            ImageCodecInfo codec = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.MimeType == "image/jpeg");
            EncoderParameters parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)options.ImageCompressionOptions.ImageQuality);
            foreach (PdfObject item in pdf.Internals.GetAllObjects())
            {
                PdfDictionary image = item as PdfDictionary;
                if (image == null || image.Stream == null || image.Elements.GetName("/Subtype") != "/Image"
                    || image.Elements.GetName("/ColorSpace") != "/DeviceRGB" || image.Elements.GetInteger("/BitsPerComponent") != 8
                    || image.Elements["/DecodeParms"] != null)
                {
                    continue;
                }
                string filter = Convert.ToString(image.Elements["/Filter"]);
                Bitmap bitmap;
                if (filter == "/DCTDecode")
                {
                    bitmap = new Bitmap(new MemoryStream(image.Stream.Value));
                }
                else if (filter == "" || filter == "/FlateDecode")
                {
                    bitmap = ToBitmap(image.Stream.UnfilteredValue, image.Elements.GetInteger("/Width"), image.Elements.GetInteger("/Height"));
                }
                else
                {
                    continue;
                }
                using (bitmap)
                using (MemoryStream jpeg = new MemoryStream())
                {
                    bitmap.Save(jpeg, codec, parameters);
                    if (jpeg.Length < image.Stream.Value.Length)
                    {
                        image.Stream.Value = jpeg.ToArray();
                        image.Elements.SetName("/Filter", "/DCTDecode");
                    }
                }
            }
        }

        private static Bitmap ToBitmap(byte[] rgb, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0, s = y * width * 3; x < width; x++, s += 3)
                {
                    // The PDF holds R, G, B; the bitmap wants B, G, R.
                    row[x * 3] = rgb[s + 2];
                    row[x * 3 + 1] = rgb[s + 1];
                    row[x * 3 + 2] = rgb[s];
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>PDFsharp holds the document in memory until Dispose, so there is nothing to free here.</summary>
        public void FreeMemory()
        {
        }

        public void Dispose()
        {
            pdf.Dispose();
            source?.Dispose();
        }
    }

    public sealed class PageCollection
    {
        private readonly PdfDocument pdf;
        internal readonly List<Page> list = new List<Page>();

        internal PageCollection(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        public int Count => list.Count;

        /// <summary>Pages are numbered from 1; a page that isn't there throws.</summary>
        public Page this[int number] => list[number - 1];

        /// <summary>Adds a new blank page.</summary>
        public Page Add()
        {
            list.Add(new Page(pdf.AddPage(), null));
            return list[list.Count - 1];
        }

        /// <summary>Copies a page of an opened file, with the stamps added to it so far.</summary>
        public Page Add(Page page)
        {
            Page copy = new Page(pdf.AddPage(page.source ?? page.pdfPage), page.source);
            copy.stamps.AddRange(page.stamps);
            list.Add(copy);
            return copy;
        }
    }

    public sealed class Page
    {
        internal readonly PdfPage pdfPage;
        // The page of the opened file this page came from, which other documents copy.
        internal readonly PdfPage source;
        internal readonly List<TextStamp> stamps = new List<TextStamp>();

        internal Page(PdfPage pdfPage, PdfPage source)
        {
            this.pdfPage = pdfPage;
            this.source = source;
        }

        public PageInfo PageInfo { get; } = new PageInfo();

        /// <summary>Images laid out from the top left inside the margins when the document is saved.</summary>
        public List<Image> Paragraphs { get; } = new List<Image>();

        public Rectangle CropBox
        {
            set { pdfPage.CropBox = new PdfRectangle(new XPoint(value.llx, value.lly), new XPoint(value.urx, value.ury)); }
        }

        public void SetPageSize(double width, double height)
        {
            pdfPage.Width = XUnit.FromPoint(width);
            pdfPage.Height = XUnit.FromPoint(height);
        }

        public void AddStamp(TextStamp stamp)
        {
            stamps.Add(stamp);
        }

        internal void Render()
        {
            if (Paragraphs.Count + stamps.Count == 0)
            {
                return;
            }
            using (XGraphics gfx = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Append))
            {
                MarginInfo margin = PageInfo.Margin;
                double top = margin.Top;
                foreach (Image image in Paragraphs)
                {
                    image.ImageStream.Position = 0;
                    XImage picture = XImage.FromStream(image.ImageStream);
                    // Scaled to the width inside the margins, or smaller where the height asks it.
                    double scale = Math.Min((gfx.PageSize.Width - margin.Left - margin.Right) / picture.PixelWidth,
                        (gfx.PageSize.Height - top - margin.Bottom) / picture.PixelHeight);
                    gfx.DrawImage(picture, margin.Left, top, picture.PixelWidth * scale, picture.PixelHeight * scale);
                    top += picture.PixelHeight * scale;
                }
                foreach (TextStamp stamp in stamps)
                {
                    stamp.Draw(gfx);
                }
            }
            Paragraphs.Clear();
            stamps.Clear();
        }
    }

    public sealed class PageInfo
    {
        public MarginInfo Margin { get; } = new MarginInfo();
    }

    public sealed class MarginInfo
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public sealed class Rectangle
    {
        internal readonly double llx, lly, urx, ury;

        public Rectangle(double llx, double lly, double urx, double ury)
        {
            this.llx = llx;
            this.lly = lly;
            this.urx = urx;
            this.ury = ury;
        }
    }

    public sealed class Image
    {
        public Stream ImageStream { get; set; }
    }

    public enum HorizontalAlignment
    {
        Center
    }

    public enum VerticalAlignment
    {
        Center
    }
}
